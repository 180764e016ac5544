// Stand-in for the game that hosts the script: not the game, only the part of its scripting API
// that src/Program.cs calls, kept in memory, and the small grid (namespace Stubs) that example/
// and tests/ build. Written from the script's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Sandbox.ModAPI.Ingame;
using VRage;

namespace VRage.Game.Components {}
namespace VRage.Collections {}
namespace VRage.Game.ModAPI.Ingame.Utilities {}
namespace Sandbox.ModAPI.Interfaces {}
namespace Sandbox.Game.EntityComponents {}
namespace Sandbox.Game.GameSystems {}
namespace Sandbox.Common.ObjectBuilders {}
namespace Sandbox.Definitions {}
namespace VRageMath {}

namespace VRage {
	// An amount with six decimals: a RawValue of 1000000 is one unit.
	public struct MyFixedPoint {
		public long RawValue;
		public static explicit operator MyFixedPoint(float value){
			MyFixedPoint result;
			result.RawValue = (long)Math.Round(value * 1000000.0);
			return result;
		}
	}
}

namespace Sandbox.ModAPI.Ingame {
	public class MyGridProgram {
		public IMyGridTerminalSystem GridTerminalSystem { get; set; }
	}
	public interface IMyGridTerminalSystem {
		IMyTerminalBlock GetBlockWithName(string name);
	}
	public interface IMyTerminalBlock {}
	public interface IMyTextPanel : IMyTerminalBlock {
		void WritePublicText(string text, bool append);
		string GetPublicText();
	}
	public interface IMyInventoryOwner {
		IMyInventory GetInventory(int index);
	}
	public interface IMyInventory {
		List<IMyInventoryItem> GetItems();
		bool TransferItemTo(IMyInventory dst, int sourceItemIndex, int? targetItemIndex, bool? stackIfPossible, MyFixedPoint? amount);
	}
	public interface IMyInventoryItem {
		MyFixedPoint Amount { get; }
		ItemContent Content { get; }
	}
	public class ItemContent {
		public string SubtypeName;
	}
}

namespace Stubs {
	public class Grid : IMyGridTerminalSystem {
		Dictionary<string, IMyTerminalBlock> blocks = new Dictionary<string, IMyTerminalBlock>();
		public T Add<T>(string name, T block) where T : IMyTerminalBlock {
			blocks[name] = block;
			return block;
		}
		public IMyTerminalBlock GetBlockWithName(string name){
			IMyTerminalBlock block;
			blocks.TryGetValue(name, out block);
			return block;
		}
	}

	public class TextPanel : IMyTextPanel {
		public string Text = "";
		public void WritePublicText(string text, bool append){
			Text = append ? Text + text : text;
		}
		public string GetPublicText(){
			return Text;
		}
	}

	public class Container : IMyTerminalBlock, IMyInventoryOwner {
		public List<Inventory> Inventories = new List<Inventory>();
		public Container(int inventories){
			for(int i = 0; i < inventories; i++){
				Inventories.Add(new Inventory());
			}
		}
		public IMyInventory GetInventory(int index){
			return Inventories[index];
		}
	}

	public class Item : IMyInventoryItem {
		public MyFixedPoint Amount { get; set; }
		public ItemContent Content { get; set; }
	}

	public class Inventory : IMyInventory {
		List<IMyInventoryItem> items = new List<IMyInventoryItem>();
		public Inventory Add(string subtype, float amount){
			items.Add(new Item { Amount = (MyFixedPoint)amount, Content = new ItemContent { SubtypeName = subtype } });
			return this;
		}
		public List<IMyInventoryItem> GetItems(){
			return items;
		}
		// Moves the amount asked for (the whole stack when null), at most what the stack holds.
		public bool TransferItemTo(IMyInventory dst, int sourceItemIndex, int? targetItemIndex, bool? stackIfPossible, MyFixedPoint? amount){
			// This stub moves items between any two inventories with no volume or mass limit and
			// no conveyor check, whereas the game moves items only between connected inventories
			// and only as far as the destination has room.
			List<IMyInventoryItem> to = dst.GetItems();
			if(sourceItemIndex < 0 || sourceItemIndex >= items.Count || targetItemIndex < 0 || targetItemIndex > to.Count){
				return false;
			}
			Item item = (Item)items[sourceItemIndex];
			MyFixedPoint moved = item.Amount;
			if(amount.HasValue && amount.Value.RawValue < moved.RawValue){
				moved = amount.Value;
			}
			MyFixedPoint left;
			left.RawValue = item.Amount.RawValue - moved.RawValue;
			item.Amount = left;
			if(left.RawValue == 0){
				items.RemoveAt(sourceItemIndex);
			}
			Item stack = stackIfPossible == true ? (Item)to.FirstOrDefault(x => x.Content.SubtypeName == item.Content.SubtypeName) : null;
			if(stack != null){
				moved.RawValue += stack.Amount.RawValue;
				stack.Amount = moved;
			}else{
				to.Insert(targetItemIndex ?? to.Count, new Item { Amount = moved, Content = item.Content });
			}
			return true;
		}
		public override string ToString(){
			return string.Join(", ", items.Select(x => x.Content.SubtypeName + " " + x.Amount.RawValue / 1000000m));
		}
	}
}
