using System;
using System.Text;
using System.Xml;

namespace NPC_Anim_XML_Lua
{
	class Program
	{
		static void Main(string[] args)
		{
			if (args.Length != 1 && args.Length != 2)
			{
				Console.WriteLine("Adds a standard, looping LUA script to an animation");
				Console.WriteLine("Usage: NPC Anim XML Lua.exe <XML File> <Optional: Frame delay (default = 80)>");

				return;
			}

			// Parse frame delay
			int frameDelay = 80;
			if (args.Length == 2)
			{
				try
				{
					frameDelay = Int32.Parse(args[1]);
				}
				catch(Exception)
				{
					Console.WriteLine("Error parsing frame delay. Using default");
				}
			}

			// Load XML
			XmlDocument doc = new XmlDocument();
			// Clearing the resolver keeps Load from fetching any external DTD or entity the file
			// refers to.
			doc.XmlResolver = null;
			try
			{
				doc.Load(args[0]);
			}
			catch(Exception ex)
			{
				Console.WriteLine("Error loading XML document:");
				Console.WriteLine(ex.Message);

				return;
			}

			// The root element must be "sequence" with a "framelist" child
			XmlNode sequenceNode = doc.SelectSingleNode("sequence");
			XmlNode frameListNode = sequenceNode?.SelectSingleNode("framelist");
			if (frameListNode == null)
			{
				Console.WriteLine("Error finding the sequence's framelist node");

				return;
			}

			// Retrieve the frame list
			XmlNodeList frameList = frameListNode.SelectNodes("frame");

			int frameCount = frameList.Count;

			// Remove any other LUA script
			XmlNodeList scriptList = sequenceNode.SelectNodes("script");
			// SelectNodes returns a static list, so removing children while iterating it skips no
			// script nodes.
			foreach (XmlNode scriptNode in scriptList)
			{
				sequenceNode.RemoveChild(scriptNode);
			}
			
			// Create the script node
			XmlElement scriptXmlNode = doc.CreateElement("script");

			// Create the LUA command attribute and set its value
			XmlAttribute luaScriptAttribute = doc.CreateAttribute("luascript");
			
			StringBuilder luaFrames = new StringBuilder("function DoAnim() delay(");
			luaFrames.Append(frameDelay.ToString());
			luaFrames.Append(") while true do frames{");

			// Frames are numbered from 1 by position, not read from the frame elements; zero
			// frames give "frames{}".
			for (int i = 0; i < frameCount; i++)
			{
				luaFrames.Append((i + 1).ToString());

				// No comma after the last number, so three frames give "frames{1,2,3}".
				if (i < frameCount - 1)
				{
					luaFrames.Append(",");
				}
			}

			luaFrames.Append("} end end");
			luaScriptAttribute.Value = luaFrames.ToString();

			// Add everything to the nodes
			scriptXmlNode.Attributes.Append(luaScriptAttribute);
			sequenceNode.AppendChild(scriptXmlNode);

			// Save the changes		
			try
			{
				// The file is overwritten in place.
				doc.Save(args[0]);
			}
			catch(Exception)
			{
				Console.WriteLine("Error saving XML file");
			}
		}
	}
}
