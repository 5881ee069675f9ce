// Stand-in for the game's part of a player: one player on the server, and the actions the game carries out for
// them (give, place, use, break, step, ignite), following the game's order of calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace Vintagestory.StandIn
{
    public class StandInPlayer : IServerPlayer, IPlayerInventoryManager, IWorldPlayerData
    {
        public readonly ItemSlot Hand = new();
        public readonly List<string> Messages = new();

        public StandInPlayer(GameWorld world)
        {
            Entity = new EntityPlayer { PlayerUID = PlayerUID, World = world, EntityId = -1 };
        }

        public string PlayerUID => "player";
        public EntityPlayer Entity { get; }
        public IPlayerInventoryManager InventoryManager => this;
        public IWorldPlayerData WorldData => this;
        public EnumGameMode CurrentGameMode { get; set; } = EnumGameMode.Survival;
        public ItemSlot ActiveHotbarSlot => Hand;

        /// <summary>Goes into the hand when it is empty or holds the same thing.</summary>
        public bool TryGiveItemstack(ItemStack itemstack, bool slotNotifyEffect = false)
        {
            if (Hand.Empty) Hand.Itemstack = itemstack.Clone();
            else if (Hand.Itemstack.Collectible == itemstack.Collectible) Hand.Itemstack.StackSize += itemstack.StackSize;
            else return false;
            return true;
        }

        public void SendMessage(int groupId, string message, EnumChatType chatType, string data = null)
        {
            Messages.Add(message);
            Console.WriteLine("[chat] " + message);
        }
    }

    public partial class GameServer
    {
        /// <summary>Runs a player's action under the game's lock, then sends the changes to the client.</summary>
        public T Do<T>(Func<T> action)
        {
            lock (Sync)
            {
                T result = action();
                SyncClient();
                return result;
            }
        }

        public CollectibleObject Find(string code) => World.ByCode.GetValueOrDefault(new AssetLocation(code));

        public string Give(string code, int count, IEnumerable<(string key, string value)> attributes) => Do(() =>
        {
            CollectibleObject collectible = Find(code);
            if (collectible == null) return "unknown code " + code;
            var stack = new ItemStack(collectible, count);
            foreach (var (key, value) in attributes) stack.Attributes.SetString(key, value);
            Player.Hand.Itemstack = stack;
            return "hand: " + stack;
        });

        public string SetBlock(string code, BlockPos pos) => Do(() =>
        {
            if (Find(code) is not Block block) return "unknown block " + code;
            World.SetBlock(block.Id, pos);
            return "set " + World.GetBlock(pos).Code;
        });

        /// <summary>The held block's TryPlaceBlock; on success one is taken from the hand (not in creative mode)
        /// and the server fires DidPlaceBlock.</summary>
        public string Place(BlockPos pos, BlockFacing face) => Do(() =>
        {
            if (Player.Hand.Itemstack?.Block is not Block block) return "no block in hand";
            // The hit point is always the top center of the block here, while in the game it is
            // where the player's aim meets the block.
            var sel = new BlockSelection { Position = pos.Copy(), Face = face, HitPosition = new Vec3d(0.5, 1, 0.5) };
            int oldId = World.GetBlock(pos).Id;
            string failureCode = null;
            if (!block.TryPlaceBlock(World, Player, Player.Hand.Itemstack, sel, ref failureCode))
            {
                return "refused" + (failureCode == null ? "" : " (" + failureCode + ")");
            }
            ItemStack used = Player.Hand.Itemstack.Clone();
            used.StackSize = 1;
            if (Player.CurrentGameMode != EnumGameMode.Creative) Player.Hand.TakeOut(1);
            ServerApi.Events.TriggerDidPlaceBlock(Player, oldId, sel, used);
            return "placed " + World.GetBlock(pos).Code;
        });

        /// <summary>A right click: the held item's OnHeldInteractStart first, then, unless it prevented the default,
        /// the block's OnBlockInteractStart.</summary>
        public string Use(BlockPos pos, bool sneak) => Do(() =>
        {
            // The face is always UP and the hit point the top center in this stub, while in the
            // game the selection comes from where the player aims.
            var sel = new BlockSelection { Position = pos.Copy(), Face = BlockFacing.UP, HitPosition = new Vec3d(0.5, 1, 0.5) };
            Player.Entity.Controls.Sneak = Player.Entity.Controls.ShiftKey = sneak;
            try
            {
                EnumHandHandling handling = EnumHandHandling.NotHandled;
                Player.Hand.Itemstack?.Collectible.OnHeldInteractStart(Player.Hand, Player.Entity, sel, null, true, ref handling);
                if (handling == EnumHandHandling.PreventDefault || handling == EnumHandHandling.PreventDefaultAction) return "used the held item";
                return World.GetBlock(pos).OnBlockInteractStart(World, Player, sel) ? "used " + World.GetBlock(pos).Code : "nothing happened";
            }
            finally
            {
                Player.Entity.Controls.Sneak = Player.Entity.Controls.ShiftKey = false;
            }
        });

        public string Break(BlockPos pos) => Do(() =>
        {
            // No break events are raised here, while the game's server fires BreakBlock before and
            // DidBreakBlock after a player breaks a block.
            Block block = World.GetBlock(pos);
            if (block.Id == 0) return "nothing to break";
            block.OnBlockBroken(World, pos, Player);
            return "broke " + block.Code;
        });

        /// <summary>The player walks onto the block: its OnEntityCollide with the player's entity.</summary>
        public string Step(BlockPos pos) => Do(() =>
        {
            Player.Entity.Pos = new Vec3d(pos.X + 0.5, pos.Y, pos.Z + 0.5);
            World.GetBlock(pos).OnEntityCollide(World, Player.Entity, pos, BlockFacing.UP, new Vec3d(), false);
            return "stepped on " + World.GetBlock(pos).Code;
        });

        /// <summary>An igniter held to the block: OnTryIgniteBlock each 1/30 s until it answers IgniteNow or the time is up,
        /// then OnTryIgniteBlockOver. Holding an extinct torch instead lights the torch from the block (OnTryIgniteStack).</summary>
        public string Ignite(BlockPos pos, float seconds) => Do(() =>
        {
            if (World.GetBlock(pos) is not IIgnitable ignitable) return "not ignitable";
            bool torch = Player.Hand.Itemstack?.Block?.Variant["state"] == "extinct";
            float secondsIgniting = 0;
            EnumIgniteState state = EnumIgniteState.NotIgnitable;
            for (; secondsIgniting <= seconds + 1e-4f; secondsIgniting += 1 / 30f)
            {
                state = torch ? ignitable.OnTryIgniteStack(Player.Entity, pos, Player.Hand, secondsIgniting)
                    : ignitable.OnTryIgniteBlock(Player.Entity, pos, secondsIgniting);
                if (state == EnumIgniteState.NotIgnitable || state == EnumIgniteState.NotIgnitablePreventDefault) return "refused";
                if (state == EnumIgniteState.IgniteNow) break;
            }
            secondsIgniting = Math.Min(secondsIgniting, seconds);
            if (torch)
            {
                if (state != EnumIgniteState.IgniteNow) return "the torch is not lit yet";
                Player.Hand.Itemstack = new ItemStack(World.GetBlock(Player.Hand.Itemstack.Block.CodeWithVariant("state", "lit")));
                return "hand: " + Player.Hand.Itemstack;
            }
            EnumHandling handling = EnumHandling.PassThrough;
            ignitable.OnTryIgniteBlockOver(Player.Entity, pos, secondsIgniting, ref handling);
            return state + " after " + secondsIgniting.ToString("0.00") + " s: " + World.GetBlock(pos).Code;
        });

        public string Show(BlockPos pos) => Do(() =>
        {
            Block block = World.GetBlock(pos);
            var text = new StringBuilder(block.Code + " \"" + block.GetPlacedBlockName(World, pos) + "\"");
            string info = block.GetPlacedBlockInfo(World, pos, Player);
            if (info.Length > 0) text.Append("\n  info: " + info.Replace("\n", "\n        "));
            BlockEntity be = World.GetBlockEntity(pos);
            if (be != null)
            {
                var tree = new TreeAttribute();
                be.ToTreeAttributes(tree);
                text.Append("\n  data: " + tree);
                if (be is IHeatSource heat) text.Append("\n  heat: " + heat.GetHeatStrength(World, pos, pos.UpCopy()));
            }
            Block clientBlock = ClientWorld.GetBlock(pos);
            var help = clientBlock.GetPlacedBlockInteractionHelp(ClientWorld, new BlockSelection { Position = pos.Copy(), Face = BlockFacing.UP }, Player)
                .Where(wi => wi.GetMatchingStacks == null || wi.GetMatchingStacks(wi, new BlockSelection { Position = pos.Copy() }, null) != null)
                .Select(wi => wi.ActionLangCode);
            text.Append("\n  client: " + clientBlock.Code + ", help [" + string.Join(", ", help) + "]");
            return text.ToString();
        });

        public string ShowHand() => Do(() =>
        {
            if (Player.Hand.Empty) return "hand: empty";
            var info = new StringBuilder();
            Player.Hand.Itemstack.Collectible.GetHeldItemInfo(Player.Hand, info, World, false);
            return ("hand: " + Player.Hand.Itemstack + "\n" + info.ToString().Trim()).Trim();
        });

        /// <summary>The stacks dropped since the last call.</summary>
        public List<ItemStack> TakeDrops() => Do(() =>
        {
            var stacks = World.DroppedItems.Select(e => e.Itemstack).Where(s => s != null).ToList();
            World.DroppedItems.Clear();
            return stacks;
        });

        public string AddRoom(BlockPos a, BlockPos b) => Do(() =>
        {
            var room = new Room { Location = new Cuboidi(a.X, a.Y, a.Z, b.X, b.Y, b.Z) };
            room.NonSkylightCount = (room.Location.X2 - room.Location.X1 + 1) * (room.Location.Z2 - room.Location.Z1 + 1);
            World.Rooms.Add(room);
            return "room " + a + " .. " + b;
        });

        public float? PerishRate(BlockPos pos) => Do(() => (World.GetBlockEntity(pos) as BlockEntityGenericTypedContainer)?.container.GetPerishRate());

        public string Spawn(string code, BlockPos pos) => Do(() =>
        {
            var location = new AssetLocation(code);
            if (!World.EntityTypes.Any(type => type.Code.Equals(location))) return "unknown entity " + code;
            var entity = World.SpawnEntity(location, new Vec3d(pos.X + 0.5, pos.Y, pos.Z + 0.5));
            return entity != null ? "spawned " + entity.Code : "refused " + code;
        });
    }
}
