/*
 * Runs an external program to completion and returns what it wrote to standard output and standard
 * error. When starting it fails, the same result type is used, with the exception's Source as
 * Output and its Message as Error. GetUnityParameter reads a value passed on the editor's command
 * line.
 */
using UnityEngine;
using System;
using System.Diagnostics;

public class CommandLineTool
{
	public class CommandResult
	{
		public string Output;
		public string Error;

		public CommandResult(string output, string error)
		{
			this.Output = output;
			this.Error = error;
		}
	}

	public static CommandResult Command(string cmd)
	{
		// Splits at the first space only, so "git log -n 1" runs git with the arguments "log -n
		// 1".
		string[] args = cmd.Split(new char[]{' '}, 2);
		try
		{
			Process proc = new Process();
			proc.StartInfo.UseShellExecute = false;
			proc.StartInfo.RedirectStandardOutput = true;
			proc.StartInfo.RedirectStandardError = true;
			proc.StartInfo.FileName = args[0];
			proc.StartInfo.Arguments = args.Length > 1 ? args[1] : string.Empty;
			proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			proc.StartInfo.CreateNoWindow = false;
			proc.Start();
			var errorRead = proc.StandardError.ReadToEndAsync();
			string output = proc.StandardOutput.ReadToEnd();
			string error = errorRead.Result;
			proc.WaitForExit();
			proc.Dispose();
			return new CommandResult(output, error);
		}
		catch (Exception e)
		{
			string output = e.Source;
			string error = e.Message;
			return new CommandResult(output, error);
		}
	}


	public static CommandResult Command(string cmd, string arguments)
	{
		try
		{
			System.Diagnostics.Process proc = new System.Diagnostics.Process();
			proc.StartInfo.UseShellExecute = false;
			proc.StartInfo.RedirectStandardOutput = true;
			proc.StartInfo.RedirectStandardError = true;
			proc.StartInfo.FileName = cmd;
			proc.StartInfo.Arguments = arguments;
			proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			proc.StartInfo.CreateNoWindow = false;
			proc.Start();
			var errorRead = proc.StandardError.ReadToEndAsync();
			string output = proc.StandardOutput.ReadToEnd();
			string error = errorRead.Result;
			proc.WaitForExit();
			return new CommandResult(output, error);
		}
		catch (Exception e)
		{
			string output = e.Source;
			string error = e.Message;
			return new CommandResult(output, error);
		}
	}


	/// <summary>
	/// Matches the start of each argument without regard to case and returns the rest of the first
	/// match; for example "-out=" with the argument "-OUT=build" gives "build". Returns null when
	/// no argument matches.
	/// </summary>
	public static string GetUnityParameter(string parameterName)
	{
		foreach(string value in Environment.GetCommandLineArgs())
		{
			if (value.ToLower().StartsWith(parameterName.ToLower()))
				return value.Substring(parameterName.Length);
		}
		return null;
	}
}
