using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using TalraTro.Core;

/// <summary>
/// Installs the machine-wide presence service for one Windows user: the service owns the device
/// identity in that user's host folder, and the user's app only reads it.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class WindowsServiceInstall
{
    const string ServiceName = "TalraTro";

    public static string DirectoryPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "TalraTro");

    /// <summary>
    /// management: true writes the consent file that lets the service carry out managed commands,
    /// false deletes it, null leaves it as it is.
    /// </summary>
    public static void Install(string sid, string server, bool? management)
    {
        AgentClient.RelayUri(server);
        var owner = new SecurityIdentifier(sid);
        var source = Environment.ProcessPath ?? throw new InvalidOperationException("تعذر تحديد ملف التطبيق.");
        var hosts = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TalraTro", "hosts", owner.Value);

        // The running service holds its executable open, so it stops before the files are replaced.
        using var controller = Exists() ? new ServiceController(ServiceName) : null;
        if (controller is not null && controller.Status != ServiceControllerStatus.Stopped)
        {
            controller.Stop();
            controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
        }
        Directory.CreateDirectory(DirectoryPath);
        WorkstationInstall.CopyExecutable(source, Path.Combine(DirectoryPath, "TalraTro.Agent.exe"));
        var service = Path.Combine(DirectoryPath, "TalraTro.Service.exe");
        WorkstationInstall.CopyExecutable(Path.Combine(Path.GetDirectoryName(source)!, "TalraTro.Service.exe"), service);

        // SYSTEM and administrators write the identity; the user may only read it.
        var inherit = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
        var security = new DirectorySecurity();
        security.SetAccessRuleProtection(true, false);
        foreach (var writer in new[] { WellKnownSidType.LocalSystemSid, WellKnownSidType.BuiltinAdministratorsSid })
            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(writer, null), FileSystemRights.FullControl, inherit, PropagationFlags.None, AccessControlType.Allow));
        security.AddAccessRule(new FileSystemAccessRule(owner, FileSystemRights.ReadAndExecute, inherit, PropagationFlags.None, AccessControlType.Allow));
        Directory.CreateDirectory(hosts).SetAccessControl(security);
        var consent = Path.Combine(hosts, "managed");
        if (management == true) File.WriteAllText(consent, server);
        else if (management == false) File.Delete(consent);

        var command = $"\"{service}\" --server {server} --state-directory \"{hosts}\" --owner {owner.Value}";
        if (controller is null) Sc("create", ServiceName, "binPath=", command, "start=", "auto", "DisplayName=", "TalraTro");
        else Sc("config", ServiceName, "binPath=", command, "start=", "auto");
        using var started = new ServiceController(ServiceName);
        started.Start();
        started.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
    }

    static bool Exists()
    {
        foreach (var service in ServiceController.GetServices())
            using (service)
                if (service.ServiceName == ServiceName) return true;
        return false;
    }

    static void Sc(params string[] arguments)
    {
        var start = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "sc.exe")) { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
        foreach (var argument in arguments) start.ArgumentList.Add(argument);
        using var sc = Process.Start(start) ?? throw new InvalidOperationException("تعذر تشغيل sc.exe.");
        var output = sc.StandardOutput.ReadToEnd();
        sc.WaitForExit();
        if (sc.ExitCode != 0) throw new InvalidOperationException("تعذر تثبيت خدمة TalraTro: " + output.Trim());
    }
}
