/*
 * Moves items between numbered inventory blocks under an item filter, keeping its settings as text
 * on an LCD panel. Each run reads an argument naming the panel and a command, loads the panel's
 * key:value lines into fields, and then does one of three things: spreads filtered items from the
 * sources across the destinations, recalls them, or toggles one item in the filter list.
 * Afterwards the panel is rewritten with the current settings and the errors gathered in this run,
 * so a toggle carries over to the next run. ParseArgs must run before Read because it sets the
 * panel name. A thrown failure ends the run before the panel is rewritten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Game.Components;
using VRage.Collections;
using VRage.Game.ModAPI.Ingame;
using VRage.Game.ModAPI.Ingame.Utilities;
using Sandbox.ModAPI.Ingame;
using Sandbox.ModAPI.Interfaces;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.GameSystems;
using Sandbox.Game;
using Sandbox.Common.ObjectBuilders;
using Sandbox.Definitions;
using VRage;
using VRage.Game;
using VRageMath;

public class Program : MyGridProgram {
	string lcdName;
	string commandKey;
	string commandVal;
	List<string> errors;
	List<string> filterList;
	string filterType;
	bool recall;
	
	string srcNamebase, destNamebase;
	/// <summary>
	/// The InvType values are inventory indexes passed to GetInventory; the Count values set how
	/// many numbered blocks GenerateSources and GenerateDestinations build.
	/// </summary>
	int srcInvType, destInvType, srcCount, destCount;
	
	string CONFIG_LCD = "config";
	
	public Program(){
	}
	
	public void Main(string arguments) {
		// These lists are rebuilt on every run because ParseLCD appends to filterList; reusing the
		// list would duplicate filters read in earlier runs.
		errors = new List<string>();
		filterList = new List<string>();
		// Resetting the name lets ParseArgs detect an argument that has no lcdName pair.
		lcdName = "";
		
		ParseArgs(arguments);
		string conf = Read(lcdName);
		ParseLCD(conf);
		
		if(commandKey == "performMove"){
			if(commandVal == "distribute"){
				Distribute();
				
			}else if(commandVal == "recall"){
				Recall();
			}else{
				errors.Add("Invalid command val: \n                         "+commandVal);
			}
			
		}else if(commandKey == "toggleFilter"){
			ToggleFilter( commandVal );
			
		}else{
			errors.Add("Invalid command key: \n                         "+commandKey);
		}
		
		// This runs even after an invalid command, so the error reaches the panel.
		WriteConfig(lcdName);
	}
	
	public void Distribute(){
		List<IMyInventory> dest = GenerateDestinations();
		List<IMyInventory> src = GenerateSources();
		float amount;
		float shareCount;
		
		foreach(IMyInventory source in src){
			List <IMyInventoryItem> items = source.GetItems();
			// Counting down means a stack removed by a transfer only shifts slots above i, and
			// those have already been visited.
			for(int i = items.Count-1; i >=0; i--){
				
				
				string itemName = source.GetItems()[i].Content.SubtypeName.ToString();
				if (FilterApproved(itemName)){
					amount = FixedPointToFloat(source.GetItems()[i].Amount);
					// The share is the amount divided by the destination count, rounded up. For
					// example, 9 items over 3 destinations gives a floor of 3 and remainder 0, so
					// the share is 3. With 10 items the remainder is 1, so the share is 4.
					shareCount = (float)Math.Floor(amount/dest.Count);
					if(amount % dest.Count != 0){
						shareCount++;
					}
					foreach(IMyInventory destination in dest){
						 // Once the stack is used up, slot i holds the next stack: it gets no more shares.
						 if(amount > 0){
						 	source.TransferItemTo(destination, i,null,true,(VRage.MyFixedPoint)shareCount);
						 }
						 amount -= shareCount;
					}
				}
			}
		}
	}
	
	public void Recall(){
		
		// The roles are swapped: the destination blocks are emptied into the first source only,
		// because destID stays 0.
		List<IMyInventory> src = GenerateDestinations();
		List<IMyInventory> dest = GenerateSources();
		
		int destID=0;
		foreach(IMyInventory source in src){
			List <IMyInventoryItem> items = source.GetItems();
			for(int i = items.Count-1; i >=0; i--){
				string itemName = items[i].Content.SubtypeName.ToString();
				
				if (FilterApproved(itemName)){
						// The whole stack is moved in a single transfer.
						source.TransferItemTo(dest[destID], i,null,true,items[i].Amount);
				}
			}
		}
	}
	
	/// <summary>
	/// An unset or "invalid" filterType rejects every item and adds one error entry per call.
	/// </summary>
	public bool FilterApproved(string itemName){
		if(filterType == "blacklist"){
			return Blacklist(itemName);
		}else if(filterType == "whitelist") {
			return Whitelist(itemName);
		}
		errors.Add("Invalid filter type");
		return false;
	}
	
	/// <summary>
	/// Matching is exact and case-sensitive against the item's subtype name.
	/// </summary>
	public bool Whitelist(string itemName){
		foreach(string filter in filterList){
			if(filter == itemName){
				return true;
			}
		}
		return false;
	}
	
	public bool Blacklist(string itemName){
		foreach(string filter in filterList){
			if(filter == itemName){
				return false;
			}
		}
		return true;
	}
	
	public List<IMyInventory> GenerateDestinations(){
		List<IMyInventory> output = new List<IMyInventory>();
		for(int i = 0; i < destCount; i++){
			// Block names are the base followed by 1 to count, so base "Cargo" with a count of 2
			// gives "Cargo1" and "Cargo2".
			output.Add(GetInvFromStr(destNamebase + (i+1), destInvType));
		}
		
		return output;
	}
	
	public List<IMyInventory> GenerateSources(){
		List<IMyInventory> output = new List<IMyInventory>();
		for(int i = 0; i < srcCount; i++){
			output.Add(GetInvFromStr(srcNamebase + (i+1), srcInvType));
		}
		
		return output;
	}
	
	public void ParseArgs(String argument) {
		if(argument == ""){
			string msg =  "Argument must include an lcd name and either a performMove or toggle command.\n";
			msg		  += "lcdName:<blockname>;performMove:[recall|distribute]\n";
			msg       += "lcdName:<blockname>;toggleFilter:<name of item>\n";
			Exception(msg);
		}
		string[] args = argument.Split(';');
		// An argument with a trailing semicolon, such as "lcdName:x;", splits into two parts but
		// the second is empty, so it is rejected.
		if(args.Length != 2 || (args.Length == 2) && (args[1].Trim() == "")){
			Exception("There must be exactly two key:pair sets, seperated by a semi-colon");
		}
		foreach(string pair in args){
			string[] reqParams = pair.Split(':');
			string key;
			string value;
			if(reqParams.Length != 2){
				Exception("Each pair of arguments must have a key, and a value separated by a colon");
			}
			// The pairs may come in either order, and any key other than lcdName becomes the
			// command. A value that contains a colon fails the check above.
			key = reqParams[0];
			value = reqParams[1];
			if(key == "lcdName"){
				lcdName = value;
			}else{
				commandKey = key;
				commandVal = value;
			}
		}
		if(lcdName == ""){
			Exception("\n\n Valid lcdName argment required");
		}
	}

	
	public void ToggleFilter(string itemName){
		// Adds a missing item or removes one occurrence of a present item; WriteConfig then stores
		// the result on the panel.
		if(!filterList.Contains(itemName)){
			filterList.Add(itemName);
		}else{
			filterList.Remove(itemName);
		}
	}
	
	public void ParseLCD(string rawConfig){
		
		string[] lines = rawConfig.Split('\n');
		foreach(string line in lines){
			string[] splitPair = line.Split(':');
			// A line must contain exactly one colon to count. The "lcdName" line written back to
			// the panel matches no case in ParseLCD_Item, so it is ignored.
			if(splitPair.Length == 2){
				string name = splitPair[0];
				string value = splitPair[1];
				ParseLCD_Item(name.Trim(), value.Trim());			
			}
		}
	}
	
	public void ParseLCD_Item(string settingName, string settingValue){
		
		switch(settingName){
			case "filters":
				string[] filters = settingValue.Split(',');
				foreach(string filter in filters){
					string filterName = filter.Trim();
					if(filterName != ""){
						filterList.Add(filterName);
					}
				}
			break;
			case "filterType":
				if(settingValue == "blacklist" ||  settingValue == "whitelist"){
					filterType = settingValue;
				}else{
					// Storing "invalid" makes FilterApproved report the problem, and the bad
					// setting stays visible when written back.
					filterType = "invalid";
				}
			break;
			case "srcNamebase":
				srcNamebase = settingValue;
			break;
			case "srcInvType":
				// A failed parse leaves the field at 0.
				Int32.TryParse(settingValue, out srcInvType);
			break;
			case "srcCount":
				Int32.TryParse(settingValue, out srcCount);
			break;
			case "destNamebase":
				destNamebase = settingValue;
			break;
			case "destInvType":
				Int32.TryParse(settingValue, out destInvType);
			break;
			case "destCount":
				Int32.TryParse(settingValue, out destCount);
			break;
		}
	}
	
	public void WriteConfig(string lcdName){
		// Clears the panel so the Append calls below build the text from scratch.
		Write("", lcdName); // write empty string to clear lcd
		Append("lcdName: "      + lcdName      + "\n", lcdName);
		Append("srcNamebase: "  + srcNamebase  + "\n", lcdName);
		Append("srcInvType: "   + srcInvType   + "\n", lcdName);
		Append("srcCount: "     + srcCount     + "\n", lcdName);
		Append("destNamebase: " + destNamebase + "\n", lcdName);
		Append("destInvType: "  + destInvType  + "\n", lcdName);
		Append("destCount: "    + destCount    + "\n", lcdName);
		Append("filterType: "   + filterType   + "\n", lcdName);
		
		if(filterList == null || filterList.Count == 0){
			Append("filters:\n", lcdName);
		}else{
			// Filters are written three per line, and ParseLCD adds from every such line. For
			// example, four filters give "filters: a, b, c, " and "filters: d, "; the trailing
			// comma splits into an empty entry, which the check in ParseLCD_Item skips.
			for(int i = 0; i < filterList.Count; i += 3){
				string msg = "filters: ";
				msg += filterList[i]+", ";
				if(i+1 < filterList.Count){
						msg += filterList[i+1]+", ";
				}
				if(i+2 < filterList.Count){
						msg += filterList[i+2]+", ";
				}
				Append(msg + "\n", lcdName);
			}
		}
		
		foreach(string error in errors){
			Append("[ERROR] - " + error + "\n", lcdName);
		}
	}
	
	public void Write(string msg, string lcdName){
		// The panel is looked up by name on every call, so Write, Append and Read each fail on
		// their own if it is missing.
		IMyTextPanel lcdPanel = GridTerminalSystem.GetBlockWithName(lcdName) as IMyTextPanel;
		if(lcdPanel == null){
			Exception("LCD Panel not found for writing to, lcdName="+lcdName);
		}
		lcdPanel.WritePublicText(msg,false);
	}
	
	public void Append(string msg, string lcdName){
		IMyTextPanel lcdPanel = GridTerminalSystem.GetBlockWithName(lcdName) as IMyTextPanel;
		if(lcdPanel == null){
			Exception("LCD Panel not found for appending to, lcdName="+lcdName);
		}
		lcdPanel.WritePublicText(msg,true);
	}
	
	public string Read(string lcdName){
		IMyTextPanel lcdPanel = GridTerminalSystem.GetBlockWithName(lcdName) as IMyTextPanel;
		if(lcdPanel == null){
			Exception("LCD Panel not found for reading from, lcdName="+lcdName);
		}
		return lcdPanel.GetPublicText();
	}
	
	public IMyInventory GetInvFromStr(string name, int invType){
		IMyInventoryOwner invOwner = GridTerminalSystem.GetBlockWithName(name) as IMyInventoryOwner;
		if(invOwner == null){
			Exception("Inventory block not found, name="+name);
		}
		return invOwner.GetInventory(invType);
	}
 
	
	public void Exception(string msg){
		// The leading blank lines set the message apart from the header of the exception text.
		throw new Exception("\n\n" + msg);
	}
	public float FixedPointToFloat(VRage.MyFixedPoint input){
		double subPoint = 1000000; // 6 decimals
		// RawValue is divided by one million, so a raw value of 2500000 becomes 2.5.
		return (float)(input.RawValue/subPoint);
	}
	
}
