/*
 * Reads the version of JpgTool.dll in the current working directory once and caches it; if loading
 * fails, version 0.0 is cached instead.
 */
using System;
using System.IO;
using System.Reflection;

namespace JpgTool
{
	public class JpgToolInfo
	{
		static Version version;
		public static Version Version
		{
			get
			{
				if (version == null)
				{
					try
					{
						version = Assembly.LoadFile(Path.Combine(Directory.GetCurrentDirectory(), "JpgTool.dll")).GetName().Version;
                    }
					catch (Exception)
					{
						version = new Version();
					}
				}
				return version;
			}
		}
	}
}
