using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using WelbeRia.PowerSyncPro.Web.Startup;

namespace WelbeRia.PowerSyncPro.Web.Tests;

/// <summary>
/// The server as Program builds it, on Kestrel and the PostgreSQL database of appsettings.json
/// (PostgreSQL must run on 127.0.0.1 with the role that README names).
/// </summary>
public class SignInRedirectTests
{
    [Fact]
    public async Task Root_goes_to_sign_in_and_after_sign_in_to_sync()
    {
        Environment.SetEnvironmentVariable("Kestrel__Endpoints__Http__Url", "http://127.0.0.1:0");
        using var host = Program.BuildWebHost(["--contentRoot", AppContext.BaseDirectory]).Build();
        await host.StartAsync();
        try
        {
            var address = host.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
            using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
            {
                BaseAddress = new Uri(address)
            };

            var anonymous = await client.GetAsync("/");
            Assert.Equal(HttpStatusCode.Redirect, anonymous.StatusCode);
            Assert.StartsWith("/Account/Login", anonymous.Headers.Location!.PathAndQuery);

            var page = await client.GetStringAsync(anonymous.Headers.Location);
            var token = Regex.Match(page, "name=\"__RequestVerificationToken\" value=\"([^\"]+)\"").Groups[1].Value;

            var wrong = await client.PostAsync("/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["__RequestVerificationToken"] = token, ["UsernameOrEmailAddress"] = "admin", ["Password"] = "wrong", ["returnUrl"] = "/"
            }));
            Assert.Equal(HttpStatusCode.OK, wrong.StatusCode);
            Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/")).StatusCode);

            var signIn = await client.PostAsync("/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["__RequestVerificationToken"] = token, ["UsernameOrEmailAddress"] = "admin", ["Password"] = "123qwe", ["returnUrl"] = "/"
            }));
            Assert.Equal(HttpStatusCode.Redirect, signIn.StatusCode);

            var home = await client.GetAsync("/");
            Assert.Equal(HttpStatusCode.Redirect, home.StatusCode);
            Assert.Equal("/sync", home.Headers.Location!.OriginalString.Replace(address, ""));
        }
        finally
        {
            await host.StopAsync();
        }
    }
}
