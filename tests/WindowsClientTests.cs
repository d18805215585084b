using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The program's Main, form and fields are private: the tests reach them by reflection and go
// through them as the program does. Each test has its own LocalApplicationData ($XDG_DATA_HOME).
public class WindowsClientTests
{
    const string Default = "http://127.0.0.1:4318/", Site = "https://agency.example/work";
    static readonly Type Client = Assembly.Load("WindowsClient").GetType("WindowsClient");
    readonly string data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    string Settings { get { return Path.Combine(data, "DorraLor", "Manager", "server.txt"); } }

    public WindowsClientTests() { Environment.SetEnvironmentVariable("XDG_DATA_HOME", data); }

    static T Field<T>(Form form, string name) { return (T)Client.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form); }
    static Form NewForm() { return (Form)Activator.CreateInstance(Client, true); }
    static string AddressShown() { using (var form = NewForm()) return Field<TextBox>(form, "address").Text; }

    // Types the address into the shown form and clicks its button, with the focus on the button.
    static (string message, bool addressFocused) Open(string text)
    {
        using (var form = NewForm())
        {
            form.Show(); Application.DoEvents();
            var address = Field<TextBox>(form, "address"); address.Text = text;
            var button = form.Controls[0].Controls.OfType<Button>().Single();
            button.Focus(); button.PerformClick(); Application.DoEvents();
            return (Field<Label>(form, "message").Text, address.Focused);
        }
    }

    [Fact]
    public void CheckAddressExitsZeroOnlyForAcceptedAddresses()
    {
        var main = Client.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
        Func<string, int> check = address => (int)main.Invoke(null, new object[] { new[] { "--check-address", address } });
        foreach (var accepted in new[] { Site, Default, "http://localhost:8080/", "  https://agency.example/  " }) Assert.True(check(accepted) == 0, accepted);
        foreach (var rejected in new[] { "http://agency.example/", "https://user:secret@agency.example/", "https://agency.example/?id=1", "https://agency.example/#top", "agency/work", "" }) Assert.True(check(rejected) == 1, rejected);
    }

    [Fact]
    public void WindowShowsTheSavedAddressOnlyWhenItPassesTheRules()
    {
        Assert.Equal(Default, AddressShown());
        Directory.CreateDirectory(Path.GetDirectoryName(Settings)); File.WriteAllText(Settings, Site);
        Assert.Equal(Site, AddressShown());
        File.WriteAllText(Settings, "http://agency.example/");
        Assert.Equal(Default, AddressShown());
    }

    [Fact]
    public void OpenStartsEdgeAsAnAppWindowAndSavesOnlyAnAcceptedAddressThatStarted()
    {
        var edge = Path.Combine(Directory.CreateDirectory(Path.Combine(data, "Microsoft", "Edge", "Application")).FullName, "msedge.exe");
        var calls = Path.Combine(Path.GetDirectoryName(edge), "calls.txt");
        var stub = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "msedge.exe");
        File.WriteAllText(edge, File.ReadAllText(stub)); // without its run bit, so starting it fails
        foreach (var rejected in new[] { "", "http://agency.example/" }) Assert.Equal(("배달대행사가 안내한 HTTPS 주소 또는 이 PC에서 실행 중인 로컬 주소를 입력하세요.", true), Open(rejected));
        Assert.Equal("업무 화면을 열지 못했습니다. 기본 브라우저 설정을 확인해 주세요.", Open(Site).message);
        Assert.False(File.Exists(Settings));
        File.Delete(edge); File.Copy(stub, edge);
        Assert.Equal("업무 화면을 열었습니다.", Open(" " + Site + " ").message);
        for (var i = 0; i < 100 && (!File.Exists(calls) || File.ReadAllText(calls).Length == 0); i++) Thread.Sleep(100);
        Assert.Equal("--app=" + Site + "\n", File.ReadAllText(calls));
        Assert.Equal(Site, File.ReadAllText(Settings));
    }
}
