using System;
using System.IO;

using UnityEngine;

/// <summary>
/// Serializable version of <see cref="M3Board"/>. Records the state of the M3Board for replaying.
/// </summary>
[Serializable]
public class M3BoardSnapshot {

	#region structs

	[Serializable]
	public class SlimSlot
	{
		float posX;
		float posY;
		M3Slot.SlotType type;
		M3Slot.BasicSlotType basicType;
		M3Slot.SpecialSlotType specialType;
		bool active;

		public Vector2 Position
		{
			get
			{
				return new Vector2(posX, posY);
			}
			set
			{
				posX = value.x;
				posY = value.y;
			}
		}

		public M3Slot.SlotType Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}

		public M3Slot.BasicSlotType BasicType
		{
			get
			{
				return basicType;
			}
			set
			{
				basicType = value;
			}
		}

		public M3Slot.SpecialSlotType SpecialType
		{
			get
			{
				return specialType;
			}
			set
			{
				specialType = value;
			}
		}

		public bool Active
		{
			get
			{
				return active;
			}
			set
			{
				active = value;
			}
		}
	}

	#endregion // structs

	#region member variables

	// Board properties
	float mBoardDimX;
	float mBoardDimY;

	// A list of the slots on the board and their stored properties
	SlimSlot[] mBoardSlots = new SlimSlot[0];

	// The slot that was moused over on input. Use with mInputDirX/Y to get the entire input action.
	float mInputPosX;
	float mInputPosY;

	// The direction of the input. Defaults to zero if not recorded.
	float mInputDirX;
	float mInputDirY;

	// A list of the last generated column of slots. Only the column can be generated at a time - M3.
	M3Slot.BasicSlotType[] mGeneratedSlotTypes = new M3Slot.BasicSlotType[0];

	#endregion // member variables

	#region member properties

	public Vector2 BoardDimensions
	{
		get
		{
			return new Vector2(mBoardDimX, mBoardDimY);
		}

	}

	public Vector2 InputPosition
	{
		get
		{
			return new Vector2(mInputPosX, mInputPosY);
		}
	}

	public Vector2 InputDirection
	{
		get
		{
			return new Vector2(mInputDirX, mInputDirY);
		}
	}

	public SlimSlot[] BoardSlots
	{
		get
		{
			return mBoardSlots;
		}
	}

	public M3Slot.BasicSlotType[] GeneratedSlotTypes
	{
		get
		{
			return mGeneratedSlotTypes;
		}
	}

	#endregion // member properties

	#region basic methods

	public void RecordCurrentBoard(M3Board board)
	{
		this.mBoardDimX = board.BoardDimensions.x;
		this.mBoardDimY = board.BoardDimensions.y;

		Array.Resize<SlimSlot>(ref this.mBoardSlots, board.Slots.Length);
		for (int i = 0, count = board.Slots.Length; i < count; ++i)
		{
			M3Slot slot = board.Slots[i];
			SlimSlot stn = new SlimSlot();
			stn.Position = slot.transform.localPosition;
			stn.Type = slot.Type;
			stn.BasicType = slot.BasicType;
			stn.SpecialType = slot.SpecialType;
			stn.Active = slot.Active;

			mBoardSlots[i] = stn;
		}
	}

	public void RecordLastInput(M3Input.M3InputInfo input)
	{
		this.mInputPosX = input.targetSlot.transform.localPosition.x;
		this.mInputPosY = input.targetSlot.transform.localPosition.y;

		this.mInputDirX = input.inputDirection.x;
		this.mInputDirY = input.inputDirection.y;
	}

	public void RecordGeneratedSlots(BetterList<M3Slot> generatedSlots)
	{
		int initialSize = mGeneratedSlotTypes.Length;
		Array.Resize(ref mGeneratedSlotTypes, mGeneratedSlotTypes.Length + generatedSlots.size);
		for (int i = 0, count = generatedSlots.size; i < count; ++i)
		{
			if (generatedSlots[i].Coloured)
			{
				mGeneratedSlotTypes[i + initialSize] = generatedSlots[i].BasicType;
			}
		}
	}

	/// <summary>
	/// Reset this snapshot without removing any of the board properties.
	/// </summary>
	public void Reset()
	{
		Array.Resize<M3Slot.BasicSlotType>(ref mGeneratedSlotTypes, 0);
	}

	#endregion // basic methods

	#region serialization tricks

	public void SaveSnapshot()
	{
		Stream stream = new MemoryStream();
		BinaryWriter bw = new BinaryWriter(stream);
		WriteSnapshot(bw);
		bw.Flush();

		// the stream position needs to be reset for the reader to read it
		// it'll continue from the end otherwise
		stream.Position = 0;

		BinaryReader br = new BinaryReader(stream);

		// for serialization of a binary file to a string we'll need to convert
		byte[] bytesTheFile = br.ReadBytes((int)stream.Length);
		string base64SerializedString = Convert.ToBase64String(bytesTheFile);

		stream.Close();

		PlayerPrefs.SetString("M3BoardSnapshot", base64SerializedString);
		PlayerPrefs.Save();

		if (Debug.isDebugBuild)
		{
			Debug.Log("Saved snapshot.");
		}
	}

	public void LoadSnapshot()
	{
		if (!PlayerPrefs.HasKey("M3BoardSnapshot"))
		{
			Debug.LogWarning("No snapshot found!");
			return;
		}

		String savedForBytes = PlayerPrefs.GetString("M3BoardSnapshot");
		// convert the string back into a serializable binary file
		byte[] bytesTheFile = Convert.FromBase64String(savedForBytes);
		Stream stream = new MemoryStream();

		// write back into a StreamReady file
		BinaryWriter bw = new BinaryWriter(stream);
		bw.Write(bytesTheFile,0, bytesTheFile.Length);
		stream.Position = 0;

		// deserialize
		M3BoardSnapshot snapshot = ReadSnapshot(new BinaryReader(stream));

		bw.Close();

		mBoardDimX = snapshot.mBoardDimX;
		mBoardDimY = snapshot.mBoardDimY;
		mBoardSlots = snapshot.mBoardSlots;
		mInputPosX = snapshot.mInputPosX;
		mInputPosY = snapshot.mInputPosY;
		mInputDirX = snapshot.mInputDirX;
		mInputDirY = snapshot.mInputDirY;
		mGeneratedSlotTypes = snapshot.mGeneratedSlotTypes;

		if (Debug.isDebugBuild)
		{
			Debug.Log("Loaded snapshot.");
		}
	}

	private void WriteSnapshot(BinaryWriter writer)
	{
		writer.Write(mBoardDimX);
		writer.Write(mBoardDimY);
		writer.Write(mInputPosX);
		writer.Write(mInputPosY);
		writer.Write(mInputDirX);
		writer.Write(mInputDirY);

		writer.Write(mBoardSlots.Length);
		foreach (SlimSlot slot in mBoardSlots)
		{
			writer.Write(slot.Position.x);
			writer.Write(slot.Position.y);
			writer.Write((int)slot.Type);
			writer.Write((int)slot.BasicType);
			writer.Write((int)slot.SpecialType);
			writer.Write(slot.Active);
		}

		writer.Write(mGeneratedSlotTypes.Length);
		foreach (M3Slot.BasicSlotType slotType in mGeneratedSlotTypes)
		{
			writer.Write((int)slotType);
		}
	}

	private static M3BoardSnapshot ReadSnapshot(BinaryReader reader)
	{
		M3BoardSnapshot snapshot = new M3BoardSnapshot();
		snapshot.mBoardDimX = reader.ReadSingle();
		snapshot.mBoardDimY = reader.ReadSingle();
		snapshot.mInputPosX = reader.ReadSingle();
		snapshot.mInputPosY = reader.ReadSingle();
		snapshot.mInputDirX = reader.ReadSingle();
		snapshot.mInputDirY = reader.ReadSingle();

		snapshot.mBoardSlots = new SlimSlot[reader.ReadInt32()];
		for (int i = 0; i < snapshot.mBoardSlots.Length; ++i)
		{
			SlimSlot slot = new SlimSlot();
			float posX = reader.ReadSingle();
			float posY = reader.ReadSingle();
			slot.Position = new Vector2(posX, posY);
			slot.Type = (M3Slot.SlotType)reader.ReadInt32();
			slot.BasicType = (M3Slot.BasicSlotType)reader.ReadInt32();
			slot.SpecialType = (M3Slot.SpecialSlotType)reader.ReadInt32();
			slot.Active = reader.ReadBoolean();
			snapshot.mBoardSlots[i] = slot;
		}

		snapshot.mGeneratedSlotTypes = new M3Slot.BasicSlotType[reader.ReadInt32()];
		for (int i = 0; i < snapshot.mGeneratedSlotTypes.Length; ++i)
		{
			snapshot.mGeneratedSlotTypes[i] = (M3Slot.BasicSlotType)reader.ReadInt32();
		}

		return snapshot;
	}

	#endregion // serialization tricks

}
