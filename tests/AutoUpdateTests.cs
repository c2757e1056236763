using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using RentaZo.Common.Application;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The post-install program and the auto-update settings (003). The registry is Mono's folder
	/// (MONO_REGISTRY_PATH, set by tests/run); the settings file is under CommonApplicationData.
	/// </summary>
	[Collection("AutoUpdate")]
	public class AutoUpdateTests : IDisposable
	{
		/// <summary>
		/// The settings file is machine-wide, so the constructor and Dispose both delete it and
		/// every test starts without one.
		/// </summary>
		static readonly string settingsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RentaZo");
		static readonly string settingsFile = Path.Combine(settingsDir, "AutoUpdateSettings.xml");
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own install folder.
		/// </summary>
		readonly string installDir = Path.Combine(Path.GetTempPath(), "rz-install-" + Guid.NewGuid().ToString("N"));

		public AutoUpdateTests()
		{
			Directory.CreateDirectory(settingsDir);
			Directory.CreateDirectory(installDir);
			File.Delete(settingsFile);
		}

		public void Dispose()
		{
			File.Delete(settingsFile);
			Directory.Delete(installDir, true);
			// Passing false lets Dispose run when no test created the key.
			Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Bridarix", false);
		}

		static void setRegistry(string name, string value)
		{
			using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Bridarix"))
				rk.SetValue(name, value);
		}

		static void runPostInstall(params string[] args)
		{
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PostInstall.exe");
			// Arguments are joined with plain spaces, so an argument holding a space would reach
			// PostInstall as two.
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args));
			psi.UseShellExecute = false;
			// The test fails if PostInstall is still running after 90 seconds.
			using (Process p = Process.Start(psi))
				Assert.True(p.WaitForExit(90000));
		}

		[Fact]
		public void PostInstallRunsUpdaterAndWritesSettings()
		{
			string auClient = Path.Combine(installDir, "AUClient.exe");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AUClient.exe"), auClient);
			setRegistry("RentaZoInstallPath40", installDir);

			runPostInstall("aupost", "true", "true");

			// The log beside the copied AUClient.exe is read to check the argument PostInstall
			// passed it.
			Assert.Equal("/PermissionManagerUninstall", File.ReadAllText(Path.Combine(installDir, "AUClient.log")).Trim());
			AutoUpdateSettings s = AutoUpdateSettings.ReadFromFile();
			Assert.True(s.AutoUpdateEnabled);
			Assert.True(s.AutoUpdateAutoInstall);
			Assert.False(s.UpdateAvailable);
		}

		[Fact]
		public void PostInstallWithoutUpdaterKeepsAutoInstallOffWhenDisabled()
		{
			setRegistry("RentaZoInstallPath40", installDir);
			// No AUClient.exe is copied here, and the second argument is "True", not "true". The
			// settings file is still written, with both flags false.
			runPostInstall("aupost", "True", "true");
			AutoUpdateSettings s = AutoUpdateSettings.ReadFromFile();
			Assert.False(s.AutoUpdateEnabled);
			Assert.False(s.AutoUpdateAutoInstall);
		}

		/// <summary>
		/// Too few arguments, a first argument other than "aupost", or no install path in the
		/// registry: no settings are written and the updater is not started.
		/// </summary>
		[Theory]
		[InlineData(true, "aupost", "true")]
		[InlineData(true, "other", "true", "true")]
		[InlineData(false, "aupost", "true", "true")]
		public void PostInstallDoesNothing(bool withInstallPath, params string[] args)
		{
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AUClient.exe"), Path.Combine(installDir, "AUClient.exe"));
			if (withInstallPath)
				setRegistry("RentaZoInstallPath40", installDir);
			runPostInstall(args);
			Assert.False(File.Exists(settingsFile));
			Assert.False(File.Exists(Path.Combine(installDir, "AUClient.log")));
		}

		[Fact]
		public void SettingsFileRoundTrip()
		{
			AutoUpdateSettings s = new AutoUpdateSettings();
			s.AutoUpdateEnabled = false;
			s.AutoUpdateAutoInstall = true;
			s.UpdateAvailable = true;
			AutoUpdateSettings.SaveToFile(s);
			AutoUpdateSettings r = AutoUpdateSettings.ReadFromFile();
			Assert.False(r.AutoUpdateEnabled);
			Assert.True(r.AutoUpdateAutoInstall);
			Assert.True(r.UpdateAvailable);
		}

		/// <summary>
		/// Element text, an unknown element, a wrong root or an empty root each make the whole file
		/// read as null.
		/// </summary>
		[Theory]
		[InlineData("<AutoUpdateSettings><AutoUpdateEnabled value=\"true\">x</AutoUpdateEnabled></AutoUpdateSettings>")]
		[InlineData("<AutoUpdateSettings><Other value=\"true\"/></AutoUpdateSettings>")]
		[InlineData("<Settings><AutoUpdateEnabled value=\"true\"/></Settings>")]
		[InlineData("<AutoUpdateSettings/>")]
		public void SettingsFileInOtherLayoutGivesNull(string xml)
		{
			File.WriteAllText(settingsFile, xml);
			Assert.Null(AutoUpdateSettings.ReadFromFile());
		}

		[Fact]
		public void SettingsFileReadsOnlyExactTrue()
		{
			// Only the exact string "true" counts. "True" reads as false, and a missing element
			// also reads as false.
			File.WriteAllText(settingsFile, "<AutoUpdateSettings><AutoUpdateEnabled value=\"True\"/><UpdateAvailable value=\"true\"/></AutoUpdateSettings>");
			AutoUpdateSettings r = AutoUpdateSettings.ReadFromFile();
			Assert.False(r.AutoUpdateEnabled);
			Assert.False(r.AutoUpdateAutoInstall);
			Assert.True(r.UpdateAvailable);
		}

		[Fact]
		public void ReadFromRegistry()
		{
			// Dispose deletes the key after every test, so here it is absent and the flag reads
			// false.
			Assert.False(AutoUpdateSettings.ReadFromRegistry().AutoUpdateEnabled);
			setRegistry("AutoUpdateEnabled", "true");
			setRegistry("AutoUpdateAutoInstall", "false");
			AutoUpdateSettings r = AutoUpdateSettings.ReadFromRegistry();
			Assert.True(r.AutoUpdateEnabled);
			Assert.False(r.AutoUpdateAutoInstall);
		}
	}
}
