/*
 * Builds the web host through Furion, replaces its logging with Serilog, and then runs the app.
 * Serilog writes to SQL Server, the console and a rolling file. The two helper methods run first,
 * and the options they return configure the SQL Server sink, which creates its table if it does
 * not exist.
 */
using Furion;
using System.Data;
using Furion.Extras.Logging.Serilog;
using Serilog;
using Serilog.Sinks.MSSqlServer;

namespace Zalvirio.Infer.Web.Entry;

internal class Program
{
    private static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args).Inject();

        var sqlServerSinkOptions = SetMSSqlServerSink();
        var columnOptions = SetMSSqlServerColumnOptionsSink();

        builder.Host.UseSerilogDefault(config =>
        {
            // Concat of a single string returns it unchanged, so this is fifty dashes closing each
            // console entry after any exception text.
            var ExceptionFormat = string.Concat(new string('-', 50));
            var outputTemplate = $"{{NewLine}}🔴{{Level:u3}}【{{Timestamp:yyyy-MM-dd HH:mm:ss.fff}}{{NewLine}}#Msg#{{Message:lj}}{{NewLine}}#Pro #{{Properties:j}}{{NewLine}}#Exc#{{Exception}}{ExceptionFormat}";
            // Each sink is wrapped in Async, so events are queued and written in the background
            // rather than on the logging thread. The file limit of 1073741824 bytes is 1 GiB;
            // reaching it starts a new file, and the 31 retained are counted in files, not days.
            config
                    .WriteTo.Async((m) => m.MSSqlServer(connectionString: App.Configuration.GetConnectionString("Zalvirio_BaseData"),
                                                        sinkOptions: sqlServerSinkOptions,
                                                        columnOptions: columnOptions))
                    .WriteTo.Async((m) => m.Console(outputTemplate: outputTemplate))
                    .WriteTo.Async(m => m.File($@"{AppDomain.CurrentDomain.BaseDirectory}Logs\Log.log",
                                    fileSizeLimitBytes: 1073741824,
                                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                                    retainedFileCountLimit: 31,
                                    rollOnFileSizeLimit: true,
                                    rollingInterval: RollingInterval.Day));
        });

        var app = builder.Build();

        app.Run();
    }

    internal static MSSqlServerSinkOptions SetMSSqlServerSink()
    {
        var sqlServerSinkOptions = new MSSqlServerSinkOptions()
        {
            TableName = "sys_Serilog",
            AutoCreateSqlTable = true,
        };
        return sqlServerSinkOptions;
    }

    internal static ColumnOptions SetMSSqlServerColumnOptionsSink()
    {
        var columnOptions = new ColumnOptions();
        // Dropping these two standard columns leaves the table with the rendered message and the
        // remaining standard fields.
        columnOptions.Store.Remove(StandardColumn.MessageTemplate);
        columnOptions.Store.Remove(StandardColumn.Properties);

        List<SqlColumn> list = new();
        // Each column is filled from the event property of the same name. The third argument
        // allows NULL, so an event without that property stores NULL there.
        list.Add(new SqlColumn("UserId", SqlDbType.Int, true));
        list.Add(new SqlColumn("UserAgent", SqlDbType.NVarChar, true));
        list.Add(new SqlColumn("Ip", SqlDbType.NVarChar, true));
        list.Add(new SqlColumn("RequestPath", SqlDbType.NVarChar, true));
        list.Add(new SqlColumn("Controller", SqlDbType.NVarChar, true));
        list.Add(new SqlColumn("Action", SqlDbType.NVarChar, true));
        list.Add(new SqlColumn("Parameter", SqlDbType.NVarChar, true));

        columnOptions.AdditionalColumns = list;

        return columnOptions;
    }
}
