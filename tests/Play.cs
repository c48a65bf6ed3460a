using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

// Runs the start (example/) as a player would: the game server stand-in on a free port in this process, the
// example in its own process reading the action lines, and what it printed handed back to the test.
public sealed class Play : IDisposable
{
	public const string ApiKey = "test-api-key";
	public readonly GameServer.Server Server;
	public readonly string DataFolder;
	public string Output = string.Empty;

	public Play(int version = 1, bool forceUpdate = false)
	{
		// Tests run side by side: a free port can be taken by another test before this one listens on it.
		for (int tries = 0; ; tries++)
		{
			Server = new GameServer.Server(GameServer.Server.FreePort(), ApiKey, version, forceUpdate);
			try
			{
				Server.Start();
				break;
			}
			catch (System.Net.HttpListenerException) when (tries < 5)
			{
			}
		}
		DataFolder = Path.Combine(Path.GetTempPath(), "play-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataFolder);
	}

	/// <summary>
	/// Starts the game (again, on the same data folder) with its input, output and errors in the caller's hands.
	/// </summary>
	public Process Start(string extraOptions)
	{
		string example = Path.Combine(Path.GetDirectoryName(typeof(Play).Assembly.Location), "Example.dll");
		ProcessStartInfo start = new ProcessStartInfo("dotnet")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			UseShellExecute = false,
		};
		start.Arguments = "\"" + example + "\" --server http://127.0.0.1:" + Server.Port + "/ --apikey " + ApiKey
			+ " --data \"" + DataFolder + "\" " + extraOptions;
		return Process.Start(start);
	}

	/// <summary>
	/// Starts the game (again, on the same data folder) and plays the given lines; returns what it printed.
	/// </summary>
	public string Run(string extraOptions, params string[] lines)
	{
		using (Process process = Start(extraOptions))
		{
			System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
			Output = string.Empty;
			int sent = 0;
			// "server stop" / "server start": once the game reaches that line, this server goes away or comes back.
			for (int i = 0; i < lines.Length; i++)
			{
				if (lines[i] == "server stop" || lines[i] == "server start")
				{
					process.StandardInput.Write(string.Join("\n", lines, sent, i + 1 - sent) + "\n");
					process.StandardInput.Flush();
					sent = i + 1;
					string line;
					do
					{
						line = process.StandardOutput.ReadLine();
						Output += line + "\n";
					}
					while (line != null && line != "> " + lines[i]);
					if (lines[i] == "server stop") Server.Stop(); else Server.Start();
				}
			}
			process.StandardInput.Write(string.Join("\n", lines.Skip(sent)) + "\n");
			process.StandardInput.Close();
			Output += process.StandardOutput.ReadToEnd();
			Assert.True(process.WaitForExit(120000), "the game did not end");
			Output += error.Result;
		}
		return Output;
	}

	public string Run(params string[] lines)
	{
		return Run(string.Empty, lines);
	}

	/// <summary>
	/// An account that signed up before the test, registered through the server's own route.
	/// </summary>
	public void AddUser(string username, string password, string firstName, string email, string dateOfBirth = "1-1-1990", string parentEmail = "")
	{
		Server.Handle("user", new System.Collections.Generic.Dictionary<string, string>
		{
			{ "apikey", ApiKey }, { "Username", username }, { "Password", password }, { "Email", email },
			{ "Firstname", firstName }, { "Lastname", "Tester" }, { "DOB", dateOfBirth }, { "ParentEmail", parentEmail }, { "Gender", "" },
		});
	}

	public void Dispose()
	{
		Server.Stop();
		try { Directory.Delete(DataFolder, true); } catch (IOException) { }
	}
}
