/*
 * Shows a Windows Forms window where the user enters a work-server address, then opens that
 * address in a browser. The constructor builds the layout and fills the address box, using the
 * saved settings file when its content passes validation and the default loopback address
 * otherwise. Clicking the button, or pressing Enter, runs OpenWorkspace. It validates the address
 * with TryReadAddress, opens it in Edge or Chrome app mode or in the default handler, and then
 * saves it. Main also has a command-line check mode that reports validity through its exit code
 * without showing a window.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

sealed class WindowsClient : Form
{
    const string Role = "관리자";
    const string DefaultAddress = "http://127.0.0.1:4318/";
    const string AccountGuide = "배달대행사의 관리자 PC 주소를 입력하고, 열린 업무 화면에서 관리자 계정으로 로그인하세요.";
    const string SettingsFolder = "Manager";
    /// <summary>
    /// Per-user settings file under local application data; it is read once in the constructor and
    /// written only after a launch succeeds.
    /// </summary>
    readonly string settings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DorraLor", SettingsFolder, "server.txt");
    readonly TextBox address = new TextBox();
    readonly Label message = new Label();

    WindowsClient()
    {
        Text = "여기서저기로 관리자 PC";
        ClientSize = new Size(605, 340);
        MinimumSize = new Size(480, 360);
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.FromArgb(239, 244, 253);
        ForeColor = Color.FromArgb(20, 34, 56);
        Font = new Font("Malgun Gothic", 10);
        Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        var panel = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(27, 20, 27, 20), ColumnCount = 1, RowCount = 7, AutoScroll = true }; panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100)); Controls.Add(panel);
        panel.Controls.Add(new Label { Text = "여기서저기로", AutoSize = true, ForeColor = Color.FromArgb(34, 81, 199) });
        panel.Controls.Add(new Label { Text = "관리자 PC", AutoSize = true, Font = new Font(Font.FontFamily, 22, FontStyle.Bold), Margin = new Padding(3, 3, 3, 12) });
        panel.Controls.Add(new Label { Text = AccountGuide, AutoSize = true, MaximumSize = new Size(520, 0), Margin = new Padding(3, 0, 3, 16) });
        panel.Controls.Add(new Label { Text = "업무 서버 주소", AutoSize = true, AccessibleName = "업무 서버 주소" });
        address.Dock = DockStyle.Top; address.AccessibleName = "업무 서버 주소"; address.Text = DefaultAddress;
        // A saved address replaces the default only if it passes the same validation used on
        // click; read or permission errors are ignored so the window still opens.
        try { Uri saved; if (File.Exists(settings) && TryReadAddress(File.ReadAllText(settings), out saved)) address.Text = saved.AbsoluteUri; } catch (IOException) { } catch (UnauthorizedAccessException) { }
        panel.Controls.Add(address);
        var button = new Button { Text = "관리자 화면 열기", AutoSize = true, Height = 42, Padding = new Padding(12, 0, 12, 0), ForeColor = Color.White, BackColor = Color.FromArgb(29, 66, 172), FlatStyle = FlatStyle.Flat, Margin = new Padding(3, 11, 3, 0) }; button.FlatAppearance.BorderSize = 0; button.Click += OpenWorkspace; panel.Controls.Add(button);
        message.AutoSize = true; message.MaximumSize = new Size(520, 0); message.Margin = new Padding(3, 10, 3, 0); panel.Controls.Add(message);
        // Makes Enter in the address box trigger the same OpenWorkspace handler as the button.
        AcceptButton = button;
    }
    static bool TryReadAddress(string input, out Uri uri)
    {
        if (!Uri.TryCreate(input.Trim(), UriKind.Absolute, out uri) || string.IsNullOrWhiteSpace(uri.Host) || uri.UserInfo.Length != 0 || uri.Query.Length != 0 || uri.Fragment.Length != 0) return false;
        return uri.Scheme == Uri.UriSchemeHttps || (uri.Scheme == Uri.UriSchemeHttp && uri.IsLoopback);
    }
    void OpenWorkspace(object sender, EventArgs e)
    {
        Uri target;
        // Invalid input only shows guidance and refocuses the box; nothing is launched or saved.
        if (!TryReadAddress(address.Text, out target)) { message.Text = "배달대행사가 안내한 HTTPS 주소 또는 이 PC에서 실행 중인 로컬 주소를 입력하세요."; address.Focus(); return; }
        // If starting the process throws Win32Exception, the handler shows an error and returns
        // before the save step, so only addresses that opened are persisted.
        try
        {
            var browser = FindBrowser();
            // With no Edge or Chrome found, shell execution opens the URL in the default handler;
            // otherwise quotes are replaced with %22 so the URL cannot end the quoted --app
            // argument early.
            if (browser == null) Process.Start(new ProcessStartInfo { FileName = target.AbsoluteUri, UseShellExecute = true });
            else Process.Start(new ProcessStartInfo { FileName = browser, Arguments = "--app=\"" + target.AbsoluteUri.Replace("\"", "%22") + "\"", UseShellExecute = false });
            message.Text = "업무 화면을 열었습니다.";
        }
        catch (Win32Exception) { message.Text = "업무 화면을 열지 못했습니다. 기본 브라우저 설정을 확인해 주세요."; return; }
        // Creates the settings folder if it is missing; write failures are silently ignored.
        try { Directory.CreateDirectory(Path.GetDirectoryName(settings)); File.WriteAllText(settings, target.AbsoluteUri); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
    static string FindBrowser()
    {
        // Checks Program Files (x86), then Program Files, then local app data, trying Edge before
        // Chrome in each, and returns the first file that exists; empty folder paths are skipped.
        foreach (var folder in new[] { Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) })
            if (!string.IsNullOrEmpty(folder)) foreach (var path in new[] { Path.Combine(folder, "Microsoft\\Edge\\Application\\msedge.exe"), Path.Combine(folder, "Google\\Chrome\\Application\\chrome.exe") }) if (File.Exists(path)) return path;
        return null;
    }
    [STAThread]
    static int Main(string[] args)
    {
        Uri checkedAddress;
        // Only exactly two arguments with this flag enter check mode, which returns 0 for a valid
        // address and 1 otherwise; any other arguments open the window.
        if (args.Length == 2 && args[0] == "--check-address") return TryReadAddress(args[1], out checkedAddress) ? 0 : 1;
        // Returns 0 once the window is closed.
        Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false); Application.Run(new WindowsClient()); return 0;
    }
}
