// Stands in for the app's web service: HTTPS on 127.0.0.1 with a certificate made at start, data from data.json, and the reply to the Settings server search.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Server;

var port = 50000;
var dataPath = Path.Combine(AppContext.BaseDirectory, "data.json");
var certPath = Path.Combine(AppContext.BaseDirectory, "localhost.pem");
var older = false;
var address = IPAddress.Loopback;
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--port": port = int.Parse(args[++i]); break;
        case "--data": dataPath = args[++i]; break;
        case "--cert": certPath = args[++i]; break;
        case "--older": older = true; break;
        case "--address": address = IPAddress.Parse(args[++i]); break;
        default:
            Console.Error.WriteLine($"Unknown option {args[i]}. Options: --port N, --data PATH, --cert PATH, --older, --address A (a loopback address)");
            return 2;
    }
}

var data = ServerData.Load(dataPath, older);
var certificate = MakeCertificate(address);
File.WriteAllText(certPath, certificate.ExportCertificatePem() + "\n");

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k => k.Listen(address, port, l => l.UseHttps(certificate)));
var app = builder.Build();

app.Use(async (context, next) =>
{
    context.Response.Headers["session-id"] = data.SessionFor(Routes.DeviceOf(context.Request));
    await next();
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
});
Routes.Map(app, data, port);
Discovery.Start(address, port);

// "Listening" is printed once Kestrel accepts connections: the start scripts and tests wait for it.
app.Start();
Console.WriteLine($"Listening on https://{address}:{port}/ (UDP search reply on the same port); data {dataPath}; certificate {certPath}");
app.WaitForShutdown();
return 0;

static X509Certificate2 MakeCertificate(IPAddress address)
{
    using var rsa = RSA.Create(2048);
    var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    names.AddDnsName("localhost");
    names.AddIpAddress(address);
    request.CertificateExtensions.Add(names.Build());
    request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
    request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
    request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
    using var made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
    return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
}
