using System.Diagnostics;
using Xunit;

namespace Zalvirio.Infer.Web.Entry.Tests;

public class ProgramTests : IDisposable
{
    private readonly string[] outputs = { "", "" };
    private readonly string requestPath = $"/job/{Guid.NewGuid():N}";
    private readonly int status;
    private readonly List<Process> processes = new();

    // Starts the SQL Server stand-in and the program as the README does, then sends one request.
    public ProgramTests()
    {
        Start(0, "Listening on", "run", "../../../../stubs/SqlServer.cs", "0");
        Environment.SetEnvironmentVariable("ConnectionStrings__Zalvirio_BaseData", $"Server=127.0.0.1,{outputs[0].Split(':', '\n')[1]};Encrypt=False");
        Start(1, "Now listening on", "Zalvirio.Infer.Web.Entry.dll", "--urls", "http://127.0.0.1:0");
        status = (int)new HttpClient().GetAsync(outputs[1].Split("on: ")[1].Split('\n')[0] + requestPath).Result.StatusCode;
        SpinWait.SpinUntil(() => outputs[1].Contains("Request finished"), 30000);
    }

    private void Start(int index, string ready, params string[] args)
    {
        var process = Process.Start(new ProcessStartInfo("dotnet", args) { RedirectStandardOutput = true });
        process.OutputDataReceived += (_, e) => outputs[index] += e.Data + "\n";
        process.BeginOutputReadLine();
        processes.Add(process);
        SpinWait.SpinUntil(() => outputs[index].Contains(ready), 120000);
    }

    public void Dispose() => processes.ForEach(p => p.Kill(true));

    [Fact]
    public void ConsoleShowsTheRequestInProgramsTemplate()
    {
        Assert.Equal(404, status);
        Assert.Matches(@"🔴INF【[\d-]+ [\d:.]+\n#Msg#Request starting \S+ GET \S+" + requestPath + @".*\n#Pro #.*\n#Exc#-{50}", outputs[1]);
    }

    [Fact]
    public void DailyFileHoldsTheRequest()
    {
        var file = $"Logs\\Log{DateTime.Now:yyyyMMdd}.log";
        SpinWait.SpinUntil(() => File.Exists(file) && File.ReadAllText(file).Contains(requestPath), 10000);
        Assert.Matches(@"\[INF\] Request starting \S+ GET \S+" + requestPath, File.ReadAllText(file));
    }

    [Fact]
    public void SqlServerGetsTheTableWithProgramsColumns()
    {
        Assert.Matches(@"CREATE TABLE \[dbo\]\.\[sys_Serilog\] \( \n(\[(Id|Message|Level|TimeStamp|Exception)\].*\n)+\[UserId\] INT NULL,\n(\[(UserAgent|Ip|RequestPath|Controller|Action|Parameter)\] NVARCHAR\(MAX\) NULL,?\n){6} CONSTRAINT", outputs[0]);
    }
}
