/*
 * Gathers host facts for a machine identifier and runs helper processes. Os detects the platform
 * once and caches it in a static field. GetUniqueId branches on Mono and Os: it hashes a Windows
 * product id or WMI hardware serials, reads an ioreg UUID on macOS, or reads the dbus machine id
 * or gethostid on Linux. GetProcessOutput runs a command with a timeout and supplies the uname and
 * ioreg text those lookups parse, while ExecuteAssembly launches a program directly or through the
 * Mono executable. Failures mostly come back as null, an error string or fixed marker strings
 * rather than exceptions.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Environment = System.Environment;

namespace Dorvara.Licensing.LicenseServer
{
	static class HardwareInfo
	{
		#region OperatingSystemType enum
		public enum OsType
		{
			Undefined,
			Unknown,
			Windows,
			MacOs,
			Linux,
		}

		static OsType OperatingSystemType;
		#endregion

		#region Unix consts/methods

		[DllImport("libc", EntryPoint = "gethostid")]
		internal static extern int GetHostId();

		internal static OsType Os
		{
			get
			{
				// Undefined is the enum's default value, so it marks the cached field as not yet
				// detected.
				if (OperatingSystemType != OsType.Undefined) return OperatingSystemType;

				var os = Environment.OSVersion;
				// PlatformID values below Unix are all Windows variants; anything else is resolved
				// by running uname and matching its trimmed output.
				if (os.Platform < PlatformID.Unix)
				{
					OperatingSystemType = OsType.Windows;
				}
				else
				{
					var unix = GetProcessOutput("uname")?.Trim();
					switch (unix)
					{
						case "Darwin":
							OperatingSystemType = OsType.MacOs;
							break;
						case "Linux":
							OperatingSystemType = OsType.Linux;
							break;
						default:
							OperatingSystemType = OsType.Unknown;
							break;
					}
				}

				return OperatingSystemType;
			}
		}

		internal static bool IsMono{ get { return Type.GetType("Mono.Runtime") != null; } }
		/// <summary>
		/// Only MacOs and Linux order after Windows in OsType, so an Unknown result counts as not
		/// Unix.
		/// </summary>
		internal static bool OsIsUnix { get { return Os > OsType.Windows; } }

		#endregion Unix consts/methods

		/// <summary>
		/// Returns null on success and an error message otherwise; with waitForExit false, success
		/// means only that the process started.
		/// </summary>
		internal static string ExecuteAssembly(string filePath, string arguments, bool withAdminPriveleges, bool waitForExit)
		{
			using( var process = new Process())
			{
				if( withAdminPriveleges && Environment.OSVersion.Platform < PlatformID.Unix && Environment.OSVersion.Version.Major >= 6 )
					process.StartInfo.Verb = "runas";

				if( !IsMono )
				{
					process.StartInfo.FileName = filePath;
					process.StartInfo.Arguments = arguments;
					process.StartInfo.UseShellExecute = true;
				}
				else
				{
					if( string.IsNullOrEmpty(typeof(int).Assembly.Location) )
						return "Could not get mono library location";

					// Climbs four directory levels from the core library's file to reach the Mono
					// install root, whose bin/mono runs the target and whose lib folder is added
					// to the library search path.
					var monoRoot = System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(typeof(int).Assembly.Location))));
					if (string.IsNullOrEmpty(monoRoot))
						return "Could not get mono root path";
					var monoPath = System.IO.Path.Combine(System.IO.Path.Combine(monoRoot, "bin"), "mono");
					if (!System.IO.File.Exists(monoPath))
						return "Missing " + monoPath;

					process.StartInfo.FileName = monoPath;
					process.StartInfo.Arguments = "\"" + filePath + "\" " + arguments;
					process.StartInfo.UseShellExecute = false;
					// macOS uses DYLD_LIBRARY_PATH and other systems LD_LIBRARY_PATH; the lib
					// folder is appended after a colon unless the current value already contains
					// it.
					var dynamicLibPathName = Os == OsType.MacOs ? "DYLD_LIBRARY_PATH" : "LD_LIBRARY_PATH";
					var dynamicMonoLibPath = System.IO.Path.Combine(monoRoot, "lib");
					if (process.StartInfo.EnvironmentVariables.ContainsKey(dynamicLibPathName))
					{
						var libraryPath = process.StartInfo.EnvironmentVariables[dynamicLibPathName];
						if (libraryPath == null || !libraryPath.Contains(dynamicMonoLibPath))
							process.StartInfo.EnvironmentVariables[dynamicLibPathName] = string.IsNullOrEmpty(libraryPath) ? dynamicMonoLibPath : libraryPath + ":" + dynamicMonoLibPath;
					}
					else
						process.StartInfo.EnvironmentVariables.Add(dynamicLibPathName, dynamicMonoLibPath);
				}

				process.StartInfo.CreateNoWindow = true;

				try { if (!process.Start()) return "Could not start process"; }
				catch (Exception ex)
				{
					return "process.Start failed, process: " + process.StartInfo.FileName + ",  exception: " + ex.Message;
				}

				if( !waitForExit ) 
					return null;

				try { process.WaitForExit(); }
				catch (Exception ex)
				{
					return "process.WaitForExit failed, process: " + process.StartInfo.FileName + ",  exception: " + ex.Message;
				}

				if( process.ExitCode != 0 )
					return "Process returned exit code " + process.ExitCode;
			}

			return null;
		}

		public static string GetWindowsProductId()
		{
			// https://docs.microsoft.com/en-us/windows/desktop/WinProg64/accessing-an-alternate-registry-view
			using (var registry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			using (var registryKey = registry.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion"))
			{
				// Opening the 64-bit view reads the same key whether the process is 32- or 64-bit;
				// a missing key or value gives null.
				return (string)registryKey?.GetValue("ProductId");
			}
		}

		public static string GetUniqueId()
		{
			if (!IsMono)
			{
				var windowsProductId = GetWindowsProductId();

				// The product id is used when present; otherwise the CPU, motherboard and volume
				// values are concatenated, and each helper returns a marker string on failure, so
				// a WMI error still yields a string.
				var hardwareId = windowsProductId ?? GetCpuId() + GetMotherBoardId() + GetVolumeSerial();
				// The motherboard serial, queried again here, keys the HMAC-SHA1, so equal product
				// ids still hash differently when board serials differ; the 20 hash bytes become
				// 40 uppercase hex digits.
				var sha = new HMACSHA1() { Key = Encoding.ASCII.GetBytes(GetMotherBoardId()) };
				sha.ComputeHash(Encoding.ASCII.GetBytes(hardwareId));

				var stringBuilder = new StringBuilder();
				foreach (var b in sha.Hash)
					stringBuilder.Append(b.ToString("X2"));

				return stringBuilder.ToString();
			}

			switch (Os)
			{
				case OsType.MacOs:
					var output = GetProcessOutput("ioreg", "-rd1 -c IOPlatformExpertDevice");
					if (output == null)
						return null;

					// ioreg prints the value as "IOPlatformUUID" = "..."; the index moves past
					// that prefix and the text up to the next quote is returned without dashes.
					var index = output.IndexOf(@"""IOPlatformUUID"" = """, StringComparison.Ordinal);
					if (index < 0)
						return null;

					index += @"""IOPlatformUUID"" = """.Length;
					var end = output.IndexOf('"', index);
					if (end <= index)
						return null;
					return output.Substring(index, end - index).Replace("-", string.Empty);

				case OsType.Linux:
					string id = null;
					if (System.IO.File.Exists("/var/lib/dbus/machine-id"))
						id = System.IO.File.ReadAllText("/var/lib/dbus/machine-id").Trim();

					if (string.IsNullOrEmpty(id))
					{
						// Widening to long before Math.Abs avoids the overflow Math.Abs raises for
						// int.MinValue; a host id of 0 is treated as no id.
						var result = Math.Abs((long)GetHostId());
						id = result != 0 ? result.ToString() : null;
					}

					return id;
			}

			return null;
		}

		internal static string GetCpuId()
		{
			var cpu = string.Empty;
			try
			{
				using (var mc = new ManagementClass("Win32_Processor"))
				{
					using (var moc = mc.GetInstances())
					{
						foreach (var o in moc)
						{
							// The check is true on the first instance, so only the first
							// processor's ProcessorId is taken; with no instances the result stays
							// empty, and any exception gives NO_CPU.
							if (cpu == String.Empty)
							{
								cpu = ((ManagementObject)o).Properties["ProcessorId"].Value.ToString();
								break;
							}
						}
					}
				}
			}
			catch (Exception)
			{
				cpu = "NO_CPU";
			}

			return cpu;
		}

		internal static string GetMotherBoardId()
		{
			try
			{
				using (var mc = new ManagementClass("Win32_BaseBoard"))
				{
					using (var moc = mc.GetInstances())
					{
						var enumerator = moc.GetEnumerator();
						enumerator.MoveNext();
						// A null serial value throws on ToString and is caught below, giving
						// NO_MOBO.
						return ((ManagementObject)enumerator.Current).Properties["SerialNumber"].Value.ToString();
					}
				}
			}
			catch (Exception)
			{
				return "NO_MOBO";
			}
		}

		internal static string GetVolumeSerial()
		{
			try
			{
				using (var mc = new ManagementClass("Win32_PhysicalMedia"))
				{
					using (var moc = mc.GetInstances())
					{
						var receivedSerialNumber = "";
						// The first medium whose MediaType equals 0x1d and whose serial is not
						// blank wins; media that throw while being read are skipped, no match
						// returns an empty string, and a failed query returns NO_VOLUME.
						foreach (var oo in moc)
						{
							try
							{
								if (oo["MediaType"] == null)
									continue;

								if ((ushort)oo["MediaType"] == 0x1d)
								{
									if (string.IsNullOrEmpty(oo["SerialNumber"].ToString().Trim()))
										continue;

									Console.WriteLine("Harddrive serial: " + (string)oo["SerialNumber"]);
									receivedSerialNumber = (string)oo["SerialNumber"];
									return receivedSerialNumber;
								}
							}
							catch
							{
							}
						}

						return receivedSerialNumber;
					}
				}
			}
			catch (Exception)
			{
				return "NO_VOLUME";
			}
		}

		internal static string GetProcessOutput(string executable, string arguments = "")
		{
			int exitCode;
			return GetProcessOutput(executable, arguments, out exitCode);
		}

		internal static string GetProcessOutput(string executable, string arguments, out int exitCode)
		{
			//* Create your Process
			var processInfo = new ProcessStartInfo(executable, arguments);
			processInfo.CreateNoWindow = true;
			processInfo.RedirectStandardError = true;
			processInfo.RedirectStandardOutput = true;
			processInfo.UseShellExecute = false;
			// exitCode keeps Int32.MinValue whenever the method returns before the process exits,
			// whether it never started or outlasted the 3000 ms wait.
			exitCode = Int32.MinValue;

			using (var process = Process.Start(processInfo))
			{
				if (process == null)
					return null;

				if (!process.WaitForExit(3000))
					return null;

				exitCode = process.ExitCode;

				// Any text on standard error makes the result null even when the exit code is 0.
				if (process.StandardError.ReadToEnd().Length > 0)
					return null;

				return process.StandardOutput.ReadToEnd();
			}
		}

		internal static string GetIoregValue(string ioregOutput, string name)
		{
			try
			{
				var pattern = '"' + name + "\" = ";
				var start = ioregOutput.IndexOf(pattern, StringComparison.Ordinal);
				if (start < 0)
					return null;
				// start skips the pattern plus one character, the opening delimiter checked just
				// below; for "x" = "abc" the result is abc, and for "x" = <"abc"> the text between
				// the angle brackets is trimmed of spaces and quotes, again giving abc.
				start = start + pattern.Length + 1;
				if (ioregOutput[start - 1] == '<')
				{
					var end = ioregOutput.IndexOf('>', start);
					if (end <= start)
						return null;

					var s = ioregOutput.Substring(start, end - start).Trim().Trim('"');
					return s;
				}
				else
				{
					var end = ioregOutput.IndexOf('"', start);
					return end > start ? ioregOutput.Substring(start, end - start) : null;
				}
			}
			catch
			{
			}

			return null;
		}
	}
}
