/*
 * Tests drive Program.Main through reflection, each on an XML file in its own temporary folder,
 * then reload the file to check the one looping Lua script, the default delay of 80, the usage
 * text for wrong argument counts and the error line for unloadable files. xUnit builds a new
 * instance for each test, so every test gets a fresh folder that Dispose removes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Xunit;

namespace NPC_Anim_XML_Lua.Tests
{
	// Runs Program.Main as the program itself does, on a file in a temporary folder
	public class ProgramTests : IDisposable
	{
		/// <summary>
		/// Three frames, which the expected script numbers 1 to 3.
		/// </summary>
		const string Frames = "<framelist><frame /><frame /><frame /></framelist>";

		readonly string path;

		public ProgramTests()
		{
			// Only the folder is created here; the file stays absent until a test writes it, which
			// the null case of UnloadableFilePrintsError relies on.
			path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "anim.xml");
		}

		public void Dispose()
		{
			Directory.Delete(Path.GetDirectoryName(path), true);
		}

		// Calls the private Main through the loaded assembly and returns the lines it printed
		static string[] Run(params string[] args)
		{
			MethodInfo main = Assembly.Load("NPC Anim XML Lua").GetType("NPC_Anim_XML_Lua.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				main.Invoke(null, new object[] { args });
			}
			finally
			{
				// Restoring in finally keeps a throwing Main from leaving the console redirected
				// for later tests.
				Console.SetOut(console);
			}
			// Dropping empty entries makes a silent run yield an empty array, as Assert.Empty
			// expects.
			return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
		}

		// The luascript of the file's only script node
		string LuaScript()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			Assert.Single(doc.SelectNodes("sequence/script"));
			return doc.SelectSingleNode("sequence/script/@luascript").Value;
		}

		[Fact]
		public void ReplacesScriptsWithOneLoopingScript()
		{
			File.WriteAllText(path, "<sequence><script luascript=\"old\" />" + Frames + "<script /></sequence>");

			Assert.Empty(Run(path, "120"));
			Assert.Equal("function DoAnim() delay(120) while true do frames{1,2,3} end end", LuaScript());

			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			Assert.Equal(3, doc.SelectNodes("sequence/framelist/frame").Count);
		}

		[Theory]
		[InlineData(null, new string[0])]
		[InlineData("fast", new[] { "Error parsing frame delay. Using default" })]
		public void FrameDelayDefaultsTo80(string delay, string[] printed)
		{
			File.WriteAllText(path, "<sequence>" + Frames + "</sequence>");

			Assert.Equal(printed, delay == null ? Run(path) : Run(path, delay));
			Assert.StartsWith("function DoAnim() delay(80) ", LuaScript());
		}

		[Theory]
		[InlineData(0)]
		[InlineData(3)]
		public void WrongArgumentCountPrintsUsage(int count)
		{
			string text = "<sequence>" + Frames + "</sequence>";
			File.WriteAllText(path, text);

			// The range takes the first count items, so 0 passes no arguments and 3 passes path,
			// "80", "80".
			Assert.Equal(new[] { "Adds a standard, looping LUA script to an animation", "Usage: NPC Anim XML Lua.exe <XML File> <Optional: Frame delay (default = 80)>" }, Run(new[] { path, "80", "80" }[..count]));
			Assert.Equal(text, File.ReadAllText(path));
		}

		[Theory]
		[InlineData(null)]
		[InlineData("not xml")]
		public void UnloadableFilePrintsError(string text)
		{
			if (text != null)
			{
				File.WriteAllText(path, text);
			}

			string[] output = Run(path, "80");
			Assert.Equal(2, output.Length);
			Assert.Equal("Error loading XML document:", output[0]);
			// A null text means the file was never written, so it must still not exist.
			Assert.Equal(text, File.Exists(path) ? File.ReadAllText(path) : null);
		}
	}
}
