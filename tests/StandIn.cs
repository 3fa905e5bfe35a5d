using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;

namespace PELDEBEX.ServerCluster.Sync.Google.Tests;

[CollectionDefinition("StandIn")]
public class StandInCollection : ICollectionFixture<StandIn>
{
}

/// <summary>
/// Starts the stand-in server (stubs/StandIn, built by the solution build) once on 127.0.0.1:5080
/// for the tests of the "StandIn" collection, seeded from stubs/seed.json, and stops it at the end.
/// </summary>
public class StandIn : IDisposable
{
  public const string Url = "http://127.0.0.1:5080/";
  public readonly string SeedFile;
  private readonly HttpClient http = new HttpClient { BaseAddress = new Uri(Url) };
  private readonly StringBuilder log = new StringBuilder();
  private Process process;

  public StandIn()
  {
    var root = AppDomain.CurrentDomain.BaseDirectory;
    while (!File.Exists(Path.Combine(root, "BackEnd.slnx")))
      root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
    var configuration = typeof(StandIn).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration ?? "Debug";
    var dll = Path.Combine(root, "stubs", "StandIn", "bin", configuration, "net10.0", "StandIn.dll");
    SeedFile = Path.Combine(root, "stubs", "seed.json");
    // The port may still be held by another run of the stand-in: retry until it is free.
    var deadline = DateTime.UtcNow.AddSeconds(120);
    while (!Start(dll))
    {
      if (DateTime.UtcNow > deadline)
        throw new InvalidOperationException($"The stand-in did not start on {Url}:\n{log}");
      Thread.Sleep(1000);
    }
  }

  private bool Start(string dll)
  {
    var listening = new ManualResetEventSlim();
    process = new Process
    {
      StartInfo = new ProcessStartInfo("dotnet", $"\"{dll}\" \"{SeedFile}\" --urls {Url.TrimEnd('/')} --parent {Process.GetCurrentProcess().Id}")
      {
        UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true,
      },
    };
    DataReceivedEventHandler read = (_, e) =>
    {
      if (e.Data == null) return;
      lock (log) log.AppendLine(e.Data);
      if (e.Data.StartsWith("StandIn listening")) listening.Set();
    };
    process.OutputDataReceived += read;
    process.ErrorDataReceived += read;
    process.Start();
    process.BeginOutputReadLine();
    process.BeginErrorReadLine();
    while (!listening.Wait(200))
      if (process.HasExited) return false;
    return true;
  }

  /// <summary>Replaces the server's whole state (JSON text or a JObject, shaped as stubs/seed.json).</summary>
  public async Task Seed(object seed)
  {
    (await http.PostAsync("_admin/seed", new StringContent(seed.ToString(), Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
  }

  /// <summary>Puts back the example seed (stubs/seed.json).</summary>
  public Task Reset() => Seed(File.ReadAllText(SeedFile));

  /// <summary>The server's whole state: accounts with calendars, events, labels, messages, history, people, channels, Gmail watch.</summary>
  public async Task<JObject> State() => JObject.Parse(await http.GetStringAsync("_admin/state"));

  /// <summary>A new Gmail message (plain RFC 822 text) in the account's mailbox, with a history record and a hub push when watched.</summary>
  public async Task AddMessage(string email, string raw, params string[] labelIds)
  {
    var body = new JObject { ["raw"] = raw, ["labelIds"] = new JArray(labelIds) };
    (await http.PostAsync($"_admin/gmail/{email}/messages", new StringContent(body.ToString(), Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
  }

  public void Dispose()
  {
    if (!process.HasExited) process.Kill();
    process.WaitForExit(5000);
    http.Dispose();
  }
}
