// Stand-in for the Furion framework: only the members that Program.cs calls.
using Serilog;

namespace Furion
{
    public static class App
    {
        public static IConfiguration Configuration { get; private set; }

        // Furion's entry point on the builder: it makes the builder's configuration App.Configuration.
        public static WebApplicationBuilder Inject(this WebApplicationBuilder builder)
        {
            Configuration = builder.Configuration;
            return builder;
        }
    }
}

namespace Furion.Extras.Logging.Serilog
{
    public static class SerilogHostBuilderExtensions
    {
        // Makes Serilog the host's logger, configured by the caller.
        public static IHostBuilder UseSerilogDefault(this IHostBuilder builder, Action<LoggerConfiguration> configure)
        {
            return builder.UseSerilog((context, config) => configure(config));
        }
    }
}
