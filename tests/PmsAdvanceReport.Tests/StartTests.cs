/*
 * Integration tests that start the real program through TestApp and check how it routes requests
 * with no database chosen and requests that no controller takes. The first test reads the raw
 * redirect from the root path. The second starts a throwaway front-end host on a loopback port and
 * points Spa:BaseUrl at it. It then checks that the status, headers, method, path, query and body
 * pass through unchanged.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace PmsAdvanceReport.Tests;

public class StartTests
{
    [Fact]
    public async Task Root_without_a_database_redirects_to_selection()
    {
        using var app = new TestApp();
        // Redirects are not followed, so the 302 and its Location header are what the assertions
        // see, not the selection page.
        var response = await app.Client(followRedirects: false).GetAsync("/");

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal("/Home/DatabaseSelection", response.Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task Requests_no_controller_takes_go_to_the_front_end_host()
    {
        var frontEnd = WebApplication.CreateBuilder();
        // Port 0 lets the OS pick a free port; the real URL is read back from host.Urls once the
        // host has started.
        frontEnd.WebHost.UseUrls("http://127.0.0.1:0");
        await using var host = frontEnd.Build();
        host.Run(async context =>
        {
            var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
            context.Response.StatusCode = 203;
            context.Response.Headers["X-Front-End"] = "react";
            // The front end echoes Host, method, path with query, and body, so the assertions can
            // check each part of the forwarded request.
            await context.Response.WriteAsync($"{context.Request.Host} {context.Request.Method} {context.Request.Path}{context.Request.QueryString} {body}");
        });
        await host.StartAsync();

        var frontEndHost = new Uri(host.Urls.Single()).Authority;
        using var app = new TestApp(new() { ["Spa:BaseUrl"] = host.Urls.Single() + "/" });
        var client = app.Client();

        var get = await client.GetAsync("/Bill/Print?billNo=L-1");
        Assert.Equal(HttpStatusCode.NonAuthoritativeInformation, get.StatusCode);
        Assert.Equal("react", get.Headers.GetValues("X-Front-End").Single());
        // The GET has an empty body, which leaves the trailing space after the query.
        Assert.Equal($"{frontEndHost} GET /Bill/Print?billNo=L-1 ", await get.Content.ReadAsStringAsync());

        var post = await client.PostAsync("/orders/new", new StringContent("{\"a\":1}", Encoding.UTF8, "application/json"));
        Assert.Equal($"{frontEndHost} POST /orders/new {{\"a\":1}}", await post.Content.ReadAsStringAsync());
    }
}
