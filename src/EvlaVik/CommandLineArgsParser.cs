/*
 * Reads named options from the process command line, where an option is the prefix followed by its
 * name and its value, if any, is the next argument. Every query rereads
 * Environment.GetCommandLineArgs, so nothing is cached and the parser holds only the prefix.
 */
using System;
using UnityEngine;

namespace EvlaVik
{

	public class CommandLineArgsParser {

		private String argPrefix = "+";

		public CommandLineArgsParser(String prefix) 
		{
			argPrefix = prefix;
		}

		public void PrintAllArgs() 
		{
			String[] args = GetAllArgs();
			foreach (String arg in args) {
				Debug.Log(arg);
			}
		}

		public String[] GetAllArgs() 
		{
			return Environment.GetCommandLineArgs();
		}

		public Boolean HasArg(String argName) 
		{
			return FindArg(argName) >= 0;
		}

		public int FindArg(String argName) 
		{
			String[] args = GetAllArgs();
			// Matching ignores case and keeps scanning after a hit, so a repeated option resolves
			// to its last occurrence; -1 means absent.
			argName = argPrefix + argName;
			int foundIndex = -1;
			for (int i = 0; i < args.Length; ++i) {
				if (args[i].ToLower().Equals(argName.ToLower())) {
					foundIndex = i;
				}
			}
			return foundIndex;
		}

		public String GetArgAt(int i) 
		{
			String[] args = GetAllArgs();
			if (i >= args.Length) 
			{
				return null;
			}
			return args[i];
		}

		public Boolean GetArgString(String argName, out String argVal) 
		{
			argVal = String.Empty;

			int argIndex = FindArg(argName);
			if (argIndex < 0) {
				return false;
			}

			// With "+port 8080", FindArg returns the index of "+port" and the value is the next
			// argument, "8080"; an option at the end of the line has no value and returns false.
			String value = GetArgAt(argIndex + 1);
			if (value == null) {
				return false;
			}

			argVal = value;

			return true;
		}

		public Boolean GetArgBool(String argName) 
		{
			// Presence alone gives true; any following value is ignored.
			int argIndex = FindArg(argName);
			if (argIndex < 0) {
				return false;
			}

			return true;
		}

		public Boolean GetArgInt(String argName, out int argVal) 
		{
			argVal = 0;
			int argIndex = FindArg(argName);
			if (argIndex < 0) {
				return false;
			}

			String value = GetArgAt(argIndex + 1);
			if (value == null) {
				return false;
			}

			Boolean success = true;
			try {
				success = int.TryParse(value, out argVal);
			} catch { 
				success = false;
			}
			return success;
		}

		public Boolean GetArgFloat(String argName, out float argVal) 
		{
			argVal = 0;
			int argIndex = FindArg(argName);
			if (argIndex < 0) {
				return false;
			}

			String value = GetArgAt(argIndex + 1);
			if (value == null) {
				return false;
			}

			Boolean success = true;
			try {
				success = float.TryParse(value, out argVal);
			} catch {
				success = false;
			}
			return success;
		}
	}
}
