// Stand-in for Vintage Story's API (Vintagestory.API.MathTools): positions, facings, vectors and shapes of numbers.
using System;
using System.Linq;
using ProtoBuf;

namespace Vintagestory.API.MathTools
{
    /// <summary>A block position; compares by value and is a protobuf contract.</summary>
    [ProtoContract]
    public class BlockPos : IEquatable<BlockPos>
    {
        [ProtoMember(1)] public int X;
        [ProtoMember(2)] public int Y;
        [ProtoMember(3)] public int Z;

        public BlockPos() { }

        public BlockPos(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public BlockPos Copy() => new(X, Y, Z);
        public BlockPos AddCopy(int dx, int dy, int dz) => new(X + dx, Y + dy, Z + dz);
        public BlockPos AddCopy(BlockFacing facing) => AddCopy(facing.DX, facing.DY, facing.DZ);
        public BlockPos UpCopy(int length = 1) => AddCopy(0, length, 0);
        public BlockPos DownCopy(int length = 1) => AddCopy(0, -length, 0);
        public BlockPos NorthCopy(int length = 1) => AddCopy(0, 0, -length);
        public BlockPos EastCopy(int length = 1) => AddCopy(length, 0, 0);
        public BlockPos SouthCopy(int length = 1) => AddCopy(0, 0, length);
        public BlockPos WestCopy(int length = 1) => AddCopy(-length, 0, 0);
        public Vec3d ToVec3d() => new(X, Y, Z);
        public Vec3f ToVec3f() => new(X, Y, Z);

        public bool Equals(BlockPos other) => other is not null && other.X == X && other.Y == Y && other.Z == Z;
        public override bool Equals(object obj) => Equals(obj as BlockPos);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public static bool operator ==(BlockPos a, BlockPos b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(BlockPos a, BlockPos b) => !(a == b);
        public override string ToString() => $"{X} {Y} {Z}";
    }

    public class BlockFacing
    {
        public static readonly BlockFacing NORTH = new(0, "north", 0, 0, -1);
        public static readonly BlockFacing EAST = new(1, "east", 1, 0, 0);
        public static readonly BlockFacing SOUTH = new(2, "south", 0, 0, 1);
        public static readonly BlockFacing WEST = new(3, "west", -1, 0, 0);
        public static readonly BlockFacing UP = new(4, "up", 0, 1, 0);
        public static readonly BlockFacing DOWN = new(5, "down", 0, -1, 0);
        public static readonly BlockFacing[] HORIZONTALS = { NORTH, EAST, SOUTH, WEST };
        public static readonly BlockFacing[] ALLFACES = { NORTH, EAST, SOUTH, WEST, UP, DOWN };

        public readonly int Index, DX, DY, DZ;
        public readonly string Code;

        private BlockFacing(int index, string code, int dx, int dy, int dz)
        {
            Index = index;
            Code = code;
            DX = dx;
            DY = dy;
            DZ = dz;
        }

        public BlockFacing Opposite => ALLFACES[Index < 4 ? (Index + 2) % 4 : 9 - Index];
        public BlockFacing GetCW() => Index < 4 ? HORIZONTALS[(Index + 1) % 4] : this;
        public BlockFacing GetCCW() => Index < 4 ? HORIZONTALS[(Index + 3) % 4] : this;

        public static BlockFacing FromCode(string code) => ALLFACES.FirstOrDefault(f => f.Code == code?.ToLowerInvariant());

        public static BlockFacing FromFirstLetter(string letter) =>
            string.IsNullOrEmpty(letter) ? null : ALLFACES.FirstOrDefault(f => f.Code[0] == char.ToLowerInvariant(letter[0]));

        public override string ToString() => Code;
    }

    public class Vec3d
    {
        public double X, Y, Z;

        public Vec3d() { }

        public Vec3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vec3d Add(double x, double y, double z)
        {
            X += x;
            Y += y;
            Z += z;
            return this;
        }
    }

    public class Vec3f
    {
        public float X, Y, Z;

        public Vec3f() { }

        public Vec3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vec3f Add(float x, float y, float z)
        {
            X += x;
            Y += y;
            Z += z;
            return this;
        }
    }

    public class Cuboidf
    {
        public float X1, Y1, Z1, X2, Y2, Z2;

        public Cuboidf(float x1, float y1, float z1, float x2, float y2, float z2)
        {
            (X1, Y1, Z1, X2, Y2, Z2) = (x1, y1, z1, x2, y2, z2);
        }
    }

    /// <summary>A box of block positions, both corners included.</summary>
    public class Cuboidi
    {
        public int X1, Y1, Z1, X2, Y2, Z2;

        public Cuboidi(int x1, int y1, int z1, int x2, int y2, int z2)
        {
            (X1, Y1, Z1, X2, Y2, Z2) = (Math.Min(x1, x2), Math.Min(y1, y2), Math.Min(z1, z2), Math.Max(x1, x2), Math.Max(y1, y2), Math.Max(z1, z2));
        }

        public bool Contains(BlockPos pos) =>
            pos.X >= X1 && pos.X <= X2 && pos.Y >= Y1 && pos.Y <= Y2 && pos.Z >= Z1 && pos.Z <= Z2;
    }

    public class NatFloat
    {
        public float avg, var;

        /// <summary>
        /// Only avg and var are kept; the game's NatFloat also records that its distribution is
        /// uniform.
        /// </summary>
        public static NatFloat createUniform(float avg, float var) => new() { avg = avg, var = var };
    }

    public enum EnumTransformFunction { LINEAR, QUADRATIC }

    public class EvolvingNatFloat
    {
        public EnumTransformFunction Transform;
        public float Factor;

        public EvolvingNatFloat(EnumTransformFunction transform, float factor)
        {
            Transform = transform;
            Factor = factor;
        }
    }

    public static class ColorUtil
    {
        public static byte[] ToBGRABytes(int color) =>
            new[] { (byte)(color >> 16), (byte)(color >> 8), (byte)color, (byte)(color >> 24) };
    }
}
