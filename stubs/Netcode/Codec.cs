// Stand-in for Unity's netcode: writes and reads the values that RPCs and network variables carry.
using System;
using System.IO;
using Unity.Collections;
using UnityEngine;

namespace Unity.Netcode
{
    static class Codec
    {
        /// <summary>
        /// Only the types listed here can be written, and any other type throws
        /// NotSupportedException, while Netcode for GameObjects also serializes
        /// INetworkSerializable types and arrays in RPCs and network variables.
        /// </summary>
        public static void Write(BinaryWriter w, Type type, object value)
        {
            if (type.IsEnum) w.Write(Convert.ToInt32(value));
            else if (type == typeof(bool)) w.Write((bool)value);
            else if (type == typeof(int)) w.Write((int)value);
            else if (type == typeof(uint)) w.Write((uint)value);
            else if (type == typeof(ulong)) w.Write((ulong)value);
            else if (type == typeof(float)) w.Write((float)value);
            else if (type == typeof(double)) w.Write((double)value);
            else if (type == typeof(string)) w.Write((string)value ?? "");
            else if (type == typeof(FixedString128Bytes)) w.Write(value.ToString());
            else if (value is Vector2 v2) Floats(w, v2.x, v2.y);
            else if (value is Vector3 v3) Floats(w, v3.x, v3.y, v3.z);
            else if (value is Quaternion q) Floats(w, q.x, q.y, q.z, q.w);
            else if (value is Color c) Floats(w, c.r, c.g, c.b, c.a);
            else if (type != typeof(ClientRpcParams)) throw new NotSupportedException($"Cannot send a {type}");
        }

        static void Floats(BinaryWriter w, params float[] values)
        {
            foreach (var value in values) w.Write(value);
        }

        public static object Read(BinaryReader r, Type type)
        {
            if (type.IsEnum) return Enum.ToObject(type, r.ReadInt32());
            if (type == typeof(bool)) return r.ReadBoolean();
            if (type == typeof(int)) return r.ReadInt32();
            if (type == typeof(uint)) return r.ReadUInt32();
            if (type == typeof(ulong)) return r.ReadUInt64();
            if (type == typeof(float)) return r.ReadSingle();
            if (type == typeof(double)) return r.ReadDouble();
            if (type == typeof(string)) return r.ReadString();
            if (type == typeof(FixedString128Bytes)) return new FixedString128Bytes(r.ReadString());
            if (type == typeof(Vector2)) return new Vector2(r.ReadSingle(), r.ReadSingle());
            if (type == typeof(Vector3)) return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            if (type == typeof(Quaternion)) return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            if (type == typeof(Color)) return new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            if (type == typeof(ClientRpcParams)) return default(ClientRpcParams);
            throw new NotSupportedException($"Cannot read a {type}");
        }
    }
}
