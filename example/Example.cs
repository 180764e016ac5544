// Does the game's part: builds a small grid on the stand-in in stubs/, runs the script once for
// each argument, as the block's Run does, and prints the panel and the containers after each run.
using System;
using Stubs;

class Example {
	static void Main(string[] args){
		Grid grid = new Grid();
		TextPanel panel = grid.Add("config", new TextPanel());
		panel.Text = "srcNamebase: Cargo\nsrcInvType: 0\nsrcCount: 1\ndestNamebase: Dest\ndestInvType: 0\ndestCount: 3\nfilterType: blacklist\nfilters: Stone\n";
		string[] names = { "Cargo1", "Dest1", "Dest2", "Dest3" };
		foreach(string name in names){
			grid.Add(name, new Container(1));
		}
		((Container)grid.GetBlockWithName("Cargo1")).Inventories[0].Add("Iron", 10).Add("Ice", 2.5f).Add("Stone", 5);
		
		Program program = new Program();
		program.GridTerminalSystem = grid;
		foreach(string argument in args){
			Console.WriteLine("> " + argument);
			try{
				program.Main(argument);
			}catch(Exception e){
				Console.WriteLine(e.Message);
			}
			Console.WriteLine(panel.Text);
			foreach(string name in names){
				Console.WriteLine(name + ": " + ((Container)grid.GetBlockWithName(name)).Inventories[0]);
			}
			Console.WriteLine();
		}
	}
}
