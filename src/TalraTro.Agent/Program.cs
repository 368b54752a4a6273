using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

internal static class WindowsHost
{
    [STAThread]
    static void Main(string[] args)
    {
        if (args is [var mode, var sessionId, var server] && mode is "--install-service" or "--install-management" or "--disable-management")
        {
            try { WindowsServiceInstall.Install(sessionId, server, args[0] == "--install-management" ? true : args[0] == "--disable-management" ? false : null); }
            catch (Exception exception) { Environment.ExitCode = 1; Console.Error.WriteLine(exception.Message); }
            return;
        }
        Application.SetHighDpiMode(HighDpiMode.PerMonitorV2);
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        try
        {
            var installed = Path.Combine(WindowsServiceInstall.DirectoryPath, "TalraTro.Agent.exe");
            if (File.Exists(installed) && !string.Equals(Environment.ProcessPath, installed, StringComparison.OrdinalIgnoreCase))
            {
                if (WorkstationInstall.InstalledLocation || (args is ["--open-client"]))
                    Process.Start(new ProcessStartInfo(installed) { UseShellExecute = true });
                else Process.Start(new ProcessStartInfo(Environment.ProcessPath!) { UseShellExecute = true, Verb = "runas",
                    ArgumentList = { "--install-service", WindowsIdentity.GetCurrent().User!.Value, "https://remote.support-host.example" } });
                return;
            }
            if ((args is ["--install"]) || (args.Length == 0 && !WorkstationInstall.InstalledLocation))
            {
                Process.Start(new ProcessStartInfo(WorkstationInstall.Install()) { UseShellExecute = true });
                return;
            }
            using var singleInstance = new Mutex(true, WorkstationInstall.InstanceName, out var firstInstance);
            if (!firstInstance)
            {
                // A second icon click should reveal the already-running session
                // instead of appearing to do nothing.
                if (EventWaitHandle.TryOpenExisting(WorkstationInstall.OpenEventName, out var open)) { using (open) open.Set(); }
                else MessageBox.Show("TalraTro يعمل بالفعل. افتحه من الأيقونة بجوار الساعة.", "TalraTro");
                return;
            }
            try
            {
                var serverUrl = args is ["--open-client"] ? "https://remote.support-host.example"
                    : args.FirstOrDefault() ?? "https://remote.support-host.example";
                using var tray = new WindowsTray(serverUrl);
                Application.Run(tray);
            }
            finally { singleInstance.ReleaseMutex(); }
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message, "TalraTro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Environment.ExitCode = 1;
        }
    }
}

internal static class WorkstationInstall
{
    public static string InstallDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TalraTro");
    public static bool InstalledLocation =>
        string.Equals(Environment.ProcessPath, Path.Combine(InstallDirectory, "TalraTro.Agent.exe"), StringComparison.OrdinalIgnoreCase) ||
        string.Equals(Environment.ProcessPath, Path.Combine(WindowsServiceInstall.DirectoryPath, "TalraTro.Agent.exe"), StringComparison.OrdinalIgnoreCase);
    public static string InstanceName => @"Local\TalraTro-" + Environment.UserName;
    public static string OpenEventName => InstanceName + "-Open";
    public static string ExitEventName => InstanceName + "-Exit";

    public static string Install()
    {
        if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException("استخدم حزمة Mac لتثبيت التطبيق.");
        // Setup replaces a running EXE; close our visible helper first while
        // treating a missing process as a normal fresh install.
        StopInstalledInstance();
        using var singleInstance = new Mutex(true, InstanceName, out var ownsInstance);
        if (!ownsInstance) throw new InvalidOperationException("أغلق TalraTro قبل تحديث النسخة الحالية.");
        try { return InstallCurrent(); }
        finally { singleInstance.ReleaseMutex(); }
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public static void StopInstalledInstance(string? installed = null)
    {
        installed ??= Path.Combine(InstallDirectory, "TalraTro.Agent.exe");
        foreach (var process in Process.GetProcessesByName("TalraTro.Agent"))
        {
            using (process)
            {
                if (process.Id == Environment.ProcessId ||
                    !string.Equals(process.MainModule?.FileName, installed, StringComparison.OrdinalIgnoreCase)) continue;
                if (EventWaitHandle.TryOpenExisting(ExitEventName, out var exit)) { using (exit) exit.Set(); }
                else process.Kill();
                if (!process.WaitForExit(15000))
                {
                    process.Kill();
                    if (!process.WaitForExit(15000)) throw new InvalidOperationException("تعذر إغلاق النسخة الحالية. أوقف الجلسة ثم أعد التحديث.");
                }
            }
        }
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    [System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("SingleFile", "IL3000",
        Justification = "An empty Assembly.Location is deliberately used to require a bundled executable.")]
    private static string InstallCurrent()
    {
        var source = Environment.ProcessPath ?? throw new InvalidOperationException("تعذر تحديد ملف التطبيق.");
        if (typeof(WorkstationInstall).Assembly.Location.Length != 0)
            throw new InvalidOperationException("استخدم ملف EXE الكامل من صفحة تنزيل TalraTro.");
        var directory = InstallDirectory;
        Directory.CreateDirectory(directory);
        var executable = Path.Combine(directory, "TalraTro.Agent.exe");
        CopyExecutable(source, executable);
        CreateShortcuts(executable, directory);
        RegisterLaunchProtocol(executable);
        Console.WriteLine("تم تثبيت TalraTro لهذا المستخدم. افتحه من اختصار سطح المكتب أو قائمة ابدأ.\n" +
                          "التثبيت لا يبدأ مشاركة الشاشة.");
        return executable;
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static void RegisterLaunchProtocol(string executable)
    {
        using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes\talratro");
        key.SetValue("", "URL:TalraTro");
        key.SetValue("URL Protocol", "");
        using var command = key.CreateSubKey(@"shell\open\command");
        command.SetValue("", $"\"{executable}\" --open-client");
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public static bool StartsAtLogin => Microsoft.Win32.Registry.GetValue(
        @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run", "TalraTro", null) is string;

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public static void ToggleStartAtLogin()
    {
        if (!InstalledLocation) throw new InvalidOperationException("ثبّت TalraTro أولًا لتفعيل التشغيل مع تسجيل الدخول.");
        using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(
            @"Software\Microsoft\Windows\CurrentVersion\Run");
        if (StartsAtLogin)
        {
            key.DeleteValue("TalraTro", false);
            return;
        }
        key.SetValue("TalraTro", $"\"{Environment.ProcessPath}\" https://remote.support-host.example");
    }

    // Replace through a staged file and backup.
    public static void CopyExecutable(string source, string executable)
    {
        if (string.Equals(source, executable, StringComparison.OrdinalIgnoreCase)) return;
        var staged = executable + ".new";
        File.Copy(source, staged, true);
        if (File.Exists(executable)) File.Copy(executable, executable + ".previous", true);
        File.Move(staged, executable, true);
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static void CreateShortcuts(string executable, string directory)
    {
        dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell")!)!;
        var shortcutPaths = new[] { Environment.SpecialFolder.DesktopDirectory, Environment.SpecialFolder.Programs }
            .Select(folder => Path.Combine(Environment.GetFolderPath(folder), "TalraTro.lnk"));
        foreach (var shortcutPath in shortcutPaths)
        {
            dynamic shortcut = shell.CreateShortcut(shortcutPath);
            shortcut.TargetPath = executable;
            shortcut.Arguments = "https://remote.support-host.example";
            shortcut.WorkingDirectory = directory;
            shortcut.Description = "TalraTro — اتصال بموافقة صاحب الجهاز";
            shortcut.Save();
        }
    }
}
