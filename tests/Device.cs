// Test helper: one device running the start (host/) as its own program, fed typed commands as a
// user would type them. Several devices may share one --cloud folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

sealed class Device : IDisposable
{
	const string marker = "frames 0";
	readonly Process m_process;
	readonly StringBuilder m_output = new StringBuilder();
	int m_read;

	public readonly string data;

	public static string NewFolder()
	{
		string path = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(path);
		return path;
	}

	public Device(string a_data = null, string a_cloud = null, string a_user = null, string a_exoset = null)
	{
		data = a_data ?? NewFolder();
		ProcessStartInfo info = new ProcessStartInfo("dotnet")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			UseShellExecute = false,
		};
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
		Add(info, "--data", data);
		Add(info, "--cloud", a_cloud);
		Add(info, "--user", a_user);
		Add(info, "--exoset", a_exoset);
		m_process = Process.Start(info);
		m_process.OutputDataReceived += (sender, e) =>
		{
			lock (m_output)
			{
				m_output.AppendLine(e.Data);
			}
		};
		m_process.BeginOutputReadLine();
	}

	static void Add(ProcessStartInfo a_info, string a_option, string a_value)
	{
		if (a_value != null)
		{
			a_info.ArgumentList.Add(a_option);
			a_info.ArgumentList.Add(a_value);
		}
	}

	/// <summary>
	/// Types the commands and waits until they have run; gives what the program printed meanwhile.
	/// </summary>
	public string Run(params string[] a_commands)
	{
		foreach (string command in a_commands)
		{
			m_process.StandardInput.WriteLine(command);
		}
		m_process.StandardInput.WriteLine(marker);
		m_process.StandardInput.Flush();
		return Until("> " + marker, 300);
	}

	/// <summary>
	/// What the program prints from now until a line holding a_text, which must come in time.
	/// </summary>
	public string Until(string a_text, int a_seconds = 60)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (clock.Elapsed.TotalSeconds < a_seconds)
		{
			lock (m_output)
			{
				string text = m_output.ToString();
				int found = text.IndexOf(a_text, m_read, StringComparison.Ordinal);
				if (found >= 0)
				{
					int end = text.IndexOf('\n', found);
					end = (end < 0) ? text.Length : end + 1;
					string result = text.Substring(m_read, end - m_read);
					m_read = end;
					return result;
				}
			}
			if (m_process.HasExited)
			{
				break;
			}
			Thread.Sleep(20);
		}
		lock (m_output)
		{
			string text = m_output.ToString();
			throw new Xunit.Sdk.XunitException("'" + a_text + "' never came; the last output:\n" + text.Substring(Math.Max(m_read, text.Length - 4000)));
		}
	}

	/// <summary>
	/// The program quits; gives the rest of what it printed.
	/// </summary>
	public string Quit()
	{
		m_process.StandardInput.WriteLine("quit");
		m_process.StandardInput.Flush();
		if (m_process.WaitForExit(60000))
		{
			m_process.WaitForExit();
		}
		lock (m_output)
		{
			string text = m_output.ToString();
			return text.Substring(m_read);
		}
	}

	public void Dispose()
	{
		if (!m_process.HasExited)
		{
			m_process.Kill(true);
		}
		m_process.Dispose();
	}
}
