/*
 * Each test gets five two-inventory containers named Cargo1, Cargo2 and Dest1 to Dest3 and a panel
 * named config that points the script at inventory index 1 of each. It then calls Program.Main
 * with "lcdName:config;" and a command. Results are checked through the Inventory strings, such as
 * "Iron 2, Ice 4", and through the panel text.
 */
using System;
using System.Collections.Generic;
using Stubs;
using Xunit;

// Each test builds a grid on the stand-in and runs the script as the game does.
public class JobTests {
	Grid grid = new Grid();
	TextPanel panel = new TextPanel();
	Program program = new Program();
	/// <summary>
	/// Maps each block name to its second inventory, the one that srcInvType and destInvType 1
	/// select, so items added here are the items the script sees.
	/// </summary>
	Dictionary<string, Inventory> inv = new Dictionary<string, Inventory>();
	
	public JobTests(){
		program.GridTerminalSystem = grid;
		grid.Add("config", panel);
		foreach(string name in new string[]{ "Cargo1", "Cargo2", "Dest1", "Dest2", "Dest3" }){
			inv[name] = grid.Add(name, new Container(2)).Inventories[1];
		}
		panel.Text = "srcNamebase: Cargo\nsrcInvType: 1\nsrcCount: 2\ndestNamebase: Dest\ndestInvType: 1\ndestCount: 3\n";
	}
	
	/// <summary>
	/// Appends only the filter lines to the base config, so each test states just its filter type
	/// and list. An empty string leaves the panel as the previous run left it.
	/// </summary>
	void Run(string filters, string command){
		panel.Text += filters;
		program.Main("lcdName:config;" + command);
	}
	
	[Fact]
	public void DistributeSplitsApprovedStacksRoundedUp(){
		inv["Cargo1"].Add("Iron", 4).Add("Stone", 5);
		inv["Cargo2"].Add("Ice", 10);
		Run("filterType: blacklist\nfilters: Stone\n", "performMove:distribute");
		Assert.Equal("Stone 5", inv["Cargo1"].ToString());
		Assert.Equal("", inv["Cargo2"].ToString());
		// Iron 4 split over 3 destinations gives shares of 2, so Dest3 gets none. Ice 10 gives
		// shares of 4, 4 and the remaining 2. Stone is blacklisted and stays in Cargo1.
		Assert.Equal("Iron 2, Ice 4", inv["Dest1"].ToString());
		Assert.Equal("Iron 2, Ice 4", inv["Dest2"].ToString());
		Assert.Equal("Ice 2", inv["Dest3"].ToString());
		// 1075 over 44 is 25 each: the 44th share finds the stack used up and Stone in its slot.
		for(int i = 4; i <= 44; i++){
			grid.Add("Dest" + i, new Container(2));
		}
		// Dest4 to Dest44 were added above, so raising destCount lets the script reach all of
		// them.
		panel.Text = panel.Text.Replace("destCount: 3", "destCount: 44");
		inv["Cargo2"].Add("Iron", 1075).Add("Stone", 1);
		// No filter lines are added, so the Stone blacklist from the first run still applies and
		// the single Stone is expected to stay.
		Run("", "performMove:distribute");
		Assert.Equal("Stone 1", inv["Cargo2"].ToString());
	}
	
	[Fact]
	public void RecallMovesApprovedStacksWholeToFirstSource(){
		inv["Cargo1"].Add("Iron", 1);
		inv["Dest1"].Add("Iron", 3).Add("Stone", 2);
		inv["Dest3"].Add("Iron", 1.5f);
		Run("filterType: whitelist\nfilters: Iron\n", "performMove:recall");
		// 1 + 3 + 1.5 gives 5.5 in a single stack in Cargo1. Stone is not on the whitelist, so it
		// stays in Dest1.
		Assert.Equal("Iron 5.5", inv["Cargo1"].ToString());
		Assert.Equal("", inv["Cargo2"].ToString());
		Assert.Equal("Stone 2", inv["Dest1"].ToString());
		Assert.Equal("", inv["Dest3"].ToString());
	}
	
	[Fact]
	public void ToggleFilterAddsAndRemovesAcrossRuns(){
		Run("filterType: blacklist\nfilters: Iron, Stone, Ice\n", "toggleFilter:Gold");
		// After the run the script has rewritten the panel with an lcdName line first. It keeps
		// the old filters line and appends a second one for the toggled item.
		Assert.Equal("lcdName: config\nsrcNamebase: Cargo\nsrcInvType: 1\nsrcCount: 2\ndestNamebase: Dest\ndestInvType: 1\ndestCount: 3\nfilterType: blacklist\n"
			+ "filters: Iron, Stone, Ice, \nfilters: Gold, \n", panel.Text);
		Run("", "toggleFilter:Stone");
		// The second run reads both filters lines as one list, drops Stone and writes them back as
		// a single line.
		Assert.EndsWith("filters: Iron, Ice, Gold, \n", panel.Text);
	}
	
	[Theory]
	[InlineData("blacklist", "bogus:Iron", "[ERROR] - Invalid command key: \n                         bogus\n")]
	[InlineData("blacklist", "performMove:bogus", "[ERROR] - Invalid command val: \n                         bogus\n")]
	[InlineData("greylist", "performMove:distribute", "filterType: invalid\nfilters:\n[ERROR] - Invalid filter type\n[ERROR] - Invalid filter type\n")]
	public void MistakesAreWrittenToThePanel(string filterType, string command, string end){
		inv["Cargo1"].Add("Iron", 4).Add("Ice", 1);
		Run("filterType: " + filterType + "\n", command);
		Assert.EndsWith(end, panel.Text);
		// Whether the command is rejected or the filter type is bad, the run must leave the source
		// inventory untouched.
		Assert.Equal("Iron 4, Ice 1", inv["Cargo1"].ToString());
	}
	
	[Theory]
	[InlineData("", "lcdName:<blockname>;toggleFilter:<name of item>")]
	[InlineData("lcdName:config", "exactly two key:pair sets")]
	[InlineData("lcdName:config;toggleFilter:a:b", "a key, and a value")]
	[InlineData("name:config;toggleFilter:Iron", "Valid lcdName argment required")]
	[InlineData("lcdName:none;toggleFilter:Iron", "LCD Panel not found for reading from, lcdName=none")]
	public void BadArgumentsEndTheRun(string argument, string message){
		// Assert.Throws matches the exact type, so these inputs must raise a plain Exception and
		// not a subclass.
		Exception e = Assert.Throws<Exception>(() => program.Main(argument));
		Assert.Contains(message, e.Message);
	}
}
