/*
 * Converts save-slot metadata to and from a versioned binary layout, written with BinaryWriter and
 * read back with BinaryReader.
 */
using System;
using System.IO;

using UnityEngine;

public class StateMetaData
{
	private const int		Version = 0x1001;
	
	public GameManager.Difficulty	_difficulty;
	public GameManager.PlayMode		_playMode;
	public string					_level = string.Empty;
	public LevelRoot.Area			_areaID;
	public float					_totalPlaytime;
	public bool						_debugStart;
	public DateTime					_savedate;
	
	/// <summary>
	/// Layout: version int, difficulty, play mode and area as ints, playtime as float, then the
	/// current time as a binary long, 28 bytes in all. _level, _debugStart and _savedate are not
	/// written; the stored date is the time of this call.
	/// </summary>
	public byte[] Serialize()
	{
		using(MemoryStream ms = new MemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(ms);
			writer.Write(Version);
			writer.Write((int)_difficulty);
			writer.Write((int)_playMode);
			writer.Write((int)_areaID);
			writer.Write(_totalPlaytime);
			writer.Write(DateTime.Now.ToBinary());
			
			return ms.ToArray();
		}
	}
	
	public static StateMetaData Deserialize(byte[] data)
	{
		using(MemoryStream ms = new MemoryStream(data))
		{
			BinaryReader reader = new BinaryReader(ms);
			
			int version = reader.ReadInt32();
			
			StateMetaData d = new StateMetaData();
			// Data from 0x1000 on holds the four game fields; only Version and later adds the
			// date, so older data gets DateTime(0).
			if(version >= 0x1000)
			{
				d._debugStart = false;
				d._difficulty = (GameManager.Difficulty)reader.ReadInt32();
				
				d._playMode = (GameManager.PlayMode)reader.ReadInt32();
				
				d._areaID = (LevelRoot.Area)reader.ReadInt32();
				d._totalPlaytime = reader.ReadSingle();
			}
			
			if(version >= Version)
			{
				d._savedate = DateTime.FromBinary(reader.ReadInt64());
			}
			else
			{
				d._savedate = new DateTime(0);
			}
			
			return d;
		}
	}
}
