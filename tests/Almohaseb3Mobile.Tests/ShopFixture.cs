using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Phone;
using Xunit;

// The app, its statics and the process-wide settings (FIREBASE_DATABASE_EMULATOR_HOST, the
// phone's storage) are shared: no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Almohaseb3Mobile.Tests
{
    // Starts stubs/Server on a free 127.0.0.1 port with a test class's own data, points Firebase
    // at it, and launches the app on the phone with a fresh storage folder for each test. Each
    // test class has a fixture of its own that derives from this one and gives its data, where
    // {A1} and {A2} stand for the addresses below.
    public abstract class ShopFixture : IDisposable
    {
        readonly Process server;
        readonly int port;
        readonly string folder = Path.Combine(Path.GetTempPath(), "almohaseb3-tests-" + Guid.NewGuid().ToString("N"));
        int launches;

        protected ShopFixture(string data)
        {
            port = FreePort();
            Address = "http://127.0.0.1:" + port;
            Address2 = "http://localhost:" + port;
            Directory.CreateDirectory(folder);
            var dataFile = Path.Combine(folder, "shop.json");
            File.WriteAllText(dataFile, data.Replace("{A1}", Address).Replace("{A2}", Address2));
            var bin = new DirectoryInfo(AppContext.BaseDirectory);
            var root = bin;
            while (!File.Exists(Path.Combine(root.FullName, "Almohaseb3Mobile.sln")))
            {
                root = root.Parent;
            }
            // The server is built with the same configuration as the tests (bin/CONFIG/net10.0).
            var dll = Path.Combine(root.FullName, "stubs", "Server", "bin", bin.Parent.Name, bin.Name, "Server.dll");
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in new[] { dll, dataFile, "--urls", Address })
            {
                start.ArgumentList.Add(arg);
            }
            server = Process.Start(start);
            server.OutputDataReceived += (s, e) => { };
            server.ErrorDataReceived += (s, e) => { };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            WaitForServer();
        }

        // The Domain records' addresses: ID 1 and ID 2 (both reach the same server).
        public string Address { get; }
        public string Address2 { get; }

        // Starts the app afresh, as the phone does: a new storage folder holding products.txt
        // when given (the saved activities, as JSON), then MainActivity.
        public Handset Launch(string products = null)
        {
            Environment.SetEnvironmentVariable("FIREBASE_DATABASE_EMULATOR_HOST", "127.0.0.1:" + port);
            var storage = Path.Combine(folder, "phone" + ++launches);
            Directory.CreateDirectory(storage);
            if (products != null)
            {
                File.WriteAllText(Path.Combine(storage, "products.txt"), products);
            }
            return Handset.Start(storage);
        }

        // Starts the app with one activity saved (ID 1 at Address), logs in as أحمد with password
        // 1234 and returns on OperationsPage.
        public Handset LogIn()
        {
            var phone = Launch("[{\"_Name\":\"متجر\",\"_IP\":\"" + Address + "\",\"Url\":\"shop\",\"ID\":1}]");
            phone.WaitFor("(MainPage)");
            phone.Row(1);
            phone.Pick("userPicker", "أحمد");
            phone.Type("passLabel", "1234");
            phone.Tap("دخول");
            phone.WaitFor("(OperationsPage)");
            return phone;
        }

        // Starts the app with one activity at address, saved under ID 9, which has no Domain record
        // (so the start keeps the address), and أحمد's login saved; returns on OperationsPage.
        public Handset LogInAt(string address)
        {
            var phone = Launch("[{\"_Name\":\"قديم\",\"_IP\":\"" + address + "\",\"Url\":\"shop\",\"ID\":9}]");
            File.WriteAllText(Path.Combine(phone.Storage, "قديم"), "{\"Name\":\"أحمد\",\"Level\":\"0\",\"Person_No\":\"1\"}");
            phone.WaitFor("(MainPage)");
            phone.Row(1);
            phone.WaitFor("(OperationsPage)");
            return phone;
        }

        public void Dispose()
        {
            server.Kill(true);
            server.WaitForExit();
            Directory.Delete(folder, true);
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        void WaitForServer()
        {
            using var http = new HttpClient();
            for (var end = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < end; Thread.Sleep(200))
            {
                try
                {
                    if (http.GetAsync(Address + "/Domain/.json").Result.IsSuccessStatusCode)
                    {
                        return;
                    }
                }
                catch (AggregateException)
                {
                }
                if (server.HasExited)
                {
                    break;
                }
            }
            throw new InvalidOperationException("stubs/Server did not start on " + Address);
        }
    }
}
