// Stand-in for KaoswapFaceImporter.exe, the separate face importer that the viewer's I key starts; not part of this project.
using System;
using System.IO;

internal static class Program
{
	private static void Main()
	{
		Console.WriteLine("KaoswapFaceImporter stand-in started in " + Directory.GetCurrentDirectory());
	}
}
