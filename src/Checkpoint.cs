/*
 * Holds a respawn checkpoint and converts it to and from a versioned binary blob. Save always
 * writes version 2, and Load reads fields according to the stored version, so version 1 blobs
 * still load.
 */
using System.Linq;
using System.IO;
using UnityEngine;

public class Checkpoint
{
    private const int SAVE_VERSION = 2;

	public bool _isValid = false;
	public Vector3 _position;
	public Vector3 _position2;
	public float _direction;
	public string _level = string.Empty;

	public byte[] Save()
	{
        using (var meStream = new MemoryStream())
        {
            var writer = new BinaryWriter(meStream);
            writer.Write((uint)SAVE_VERSION);
            writer.Write(_isValid);
            writer.Write(_position.x);
            writer.Write(_position.y);
            writer.Write(_direction);
            writer.Write(_level);
            // Fields added in version 2 follow the version 1 block. z is never written and loads
            // as 0.
            writer.Write(_position2.x);
            writer.Write(_position2.y);
            return meStream.ToArray();
        }
	}

	public void Load(byte[] data)
	{
        using (var meStream = new MemoryStream(data))
        {
            var reader = new BinaryReader(meStream);
            var version = (int)reader.ReadUInt32();
            if (version >= 1)
            {
                _isValid = reader.ReadBoolean();
                _position.x = reader.ReadSingle();
                _position.y = reader.ReadSingle();
                _position.z = 0;
                _direction = reader.ReadSingle();
                _level = reader.ReadString();
            }

            if (version >= 2)
            {
                _position2.x = reader.ReadSingle();
                _position2.y = reader.ReadSingle();
                _position2.z = 0;
            }
            else
            {
                // Version 1 data has no second position, so it copies the first. A version 0 blob
                // reads nothing else but still gets this copy.
                _position2 = _position;
            }
        }
	}
}
