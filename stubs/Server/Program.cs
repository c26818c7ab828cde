// Stand-in for the app's back end (services, messaging, patient portal, Lorriria and Keycloak): a small ASP.NET Core server, state in memory.
//
// Start:   dotnet run --project stubs/Server --urls http://127.0.0.1:5080        (then NORVENEX_BASE_URL=http://127.0.0.1:5080)
// Seed:    seed.json beside the binary (copied from stubs/Server), or --seed PATH.
// In-process (tests), the public entry point:
//          WebApplication app = ServerHost.Build(new[] { "--urls", "http://127.0.0.1:0" });
//          await app.StartAsync();
//          string baseUrl = ServerHost.BaseUrl(app);      // e.g. http://127.0.0.1:41873, the app's NORVENEX_BASE_URL
//          State state = ServerHost.StateOf(app);         // state.Outbox / state.LastSent("5550102233") read what was "sent"
//          ... await app.StopAsync();
//
// Routes, all matched without regard to case, each under the base URL the app derives from NORVENEX_BASE_URL:
//   /services                 ServicesNorveNex (account, registration, patients, medications, refills, pharmacies, legal, settings, audit)
//   /messaging/Messaging      Messaging + "/Messaging" (secure messages, devices, notification enrolment)
//   /portal                   PatientPortal (consolidated view page)
//   /lorriria                 Lorriria web messaging (a plain page)
//   /lorriria-notifications   LorririaNotifications (push device registration)
//   /keycloak                 Keycloak OIDC stand-in (discovery, keys, sign-in page, token with code/refresh/password grants)
//   /maps/geocode?address=    the phone's maps service (Essentials' Geocoding): positions of the seed's pharmacies
// Sessions are RS256 JWTs (exp in the future, "sid" names the session) sent as "Authorization: Bearer" or "evvorio-SecurityToken".
//
// What a real server sends by SMS or e-mail is printed on the console, one line each, and kept in State.Outbox:
//   [sms] to 5550102233: code 123456                 (validation code; [email] when sent by e-mail)
//   [email] to jane@example.com: username janedoe85  (username reminder)
//   [email] to jane@example.com: reset-link http://127.0.0.1:5080/services/Account/ResetPassword?token=...
//   [email] to jane@example.com: validation-token 123456   (new e-mail address to confirm before the next sign-in)
//
// The one test request: a pharmacist's reply into a patient's conversation (the app's next message sync brings it in):
//   POST /messaging/Messaging/Test/PharmacistReply
//   { "PatientID": "<NorveNexPatientID or PioneerPersonID>", "LocationDEI": "<pharmacy DEI>", "Body": "Your refill is ready.",
//     "EmployeeID": "<optional staff id; default the first pharmacist>",
//     "AttachmentFileName": "label.pdf", "AttachmentBase64": "<optional>", "AttachmentType": 20,
//     "FileGroupID": "<optional; the message then links to /portal/consolidatedview/{FileGroupID}>" }
//   -> 200 { "MessageID": "..." }, or 400 with the reason as text.
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace NorveNex.Server;

public static class ServerHost
{
    /// <summary>Builds the server (not started). Arguments as for dotnet run: --urls, and --seed PATH for another seed file.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
        string seed = builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
        var state = State.Load(seed);
        builder.Services.AddSingleton(state);

        var app = builder.Build();
        // One request at a time: the state is plain collections.
        var gate = new SemaphoreSlim(1, 1);
        app.Use(async (context, next) =>
        {
            await gate.WaitAsync();
            try
            {
                state.Issuer = $"{context.Request.Scheme}://{context.Request.Host}/keycloak";
                await next();
            }
            finally { gate.Release(); }
        });

        AccountRoutes.Map(app.MapGroup("/services"), state);
        CareRoutes.Map(app.MapGroup("/services"), state);
        CareRoutes.MapGeocoder(app.MapGroup("/maps"), state);
        MessagingRoutes.Map(app.MapGroup("/messaging/Messaging"), app.MapGroup("/lorriria-notifications"), state);
        SignInRoutes.MapKeycloak(app.MapGroup("/keycloak"), state);
        SignInRoutes.MapPages(app, state);
        return app;
    }

    /// <summary>The address the started server listens on (the real port when started on port 0).</summary>
    public static string BaseUrl(WebApplication app) =>
        app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/');

    public static State StateOf(WebApplication app) => app.Services.GetRequiredService<State>();
}

static class Program
{
    static void Main(string[] args) => ServerHost.Build(args).Run();
}
