/*
 * Parses a byte array of comma-separated records into lists of strings, enumerated one record per
 * entry. The first record's field count becomes the expected width. Later shorter records are
 * padded with a marker string, and longer ones are only logged. Fields may be quoted, with a
 * doubled quote standing for one quote, and each field's bytes are decoded as UTF-8.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class CSVReader : IEnumerable
{
	List<List<string>> _records;
	int _headerLength = 0;

	public CSVReader(byte[] data)
	{ Parse(data); }

	// IEnumerable override
	IEnumerator IEnumerable.GetEnumerator()
	{
		return _records.GetEnumerator();
	}

	public void Parse(byte[] data)
	{
		int index = 0;

		_records = new List<List<string>>();
		List<string> record = null;
		
		// Apples, Banannas, Oranges
		// Red,
		// Blue, Blue

		while (index < data.Length)
		{
			if (record == null)
			{
				record = ParseRecord(data, ref index);
				// Example: a header of three fields followed by the line "Red," gives ["Red"],
				// which is then padded to three entries.
				_headerLength = record.Count;
			}
			else
			{
				record = ParseRecord(data, ref index);
			}

			if (record != null)
				_records.Add(record);

			// skip line endings
			NextRecord(data, ref index);
		}
	}

	bool EOL(byte[] data, ref int index)
	{
		// \n
		if (data[index] == '\n' || data[index] == '\r') { return true; }
		return false;
	}

	void NextRecord(byte[] data, ref int index)
	{
		if (index >= data.Length) { return; }
		// Accepts \n, \r\n, or a lone \r as the final byte; a \r followed by anything else throws.
		if (data[index] == '\n') { index++; return; }
		// A lone '\r' at the last byte is consumed; any other '\r' must be followed by
		// '\n'.
		if ((data.Length - 1) <= index) { index++; return; }

		if (data[index] == '\r' && data[index + 1] == '\n' )
		{ 
			index += 2; 
			return; 
		}
		throw new Exception("Error!!");
	}

	public List<string> ParseRecord(byte[] data, ref int index)
	{
		List<string> items = new List<string>();

		while (index < data.Length && !EOL(data, ref index) )
		{
			// empty case
			if (data[index] == ',')
			{
				// A comma at a field start yields an empty field. A comma just before the line end
				// adds none, so "a," gives one field.
				items.Add(string.Empty);
			}
			else
			{
				string str = ParseItem(data, ref index);
				items.Add(str);
			}

			// skip commas
			if (index < data.Length && data[index] == ',') { index++; }
		}

		if (_headerLength != 0)
		{
			// The third field, when present, names the record in log messages.
			string recordName = items.Count > 2 ? items[2] : string.Empty;
			if (items.Count < _headerLength)
			{
				UnityEngine.Debug.LogError("record: " + recordName + " to short!");
				while (items.Count < _headerLength)
				{
					items.Add("{NT}MISSING!{NT}");
				}
			}
			else if (_headerLength < items.Count)
			{
				UnityEngine.Debug.LogError("record: " + recordName + " to long!");
			}
		}
		return items;
	}

	public string ParseItem(byte[] data, ref int index)
	{
		bool escapeMode = false;
		List<byte> bytes = new List<byte>();
		// A quote opens a quoted field only as the field's first byte; elsewhere quotes are kept
		// as ordinary bytes.
		if (data[index] == '\"') 
		{
			index++;
			escapeMode = true;
		}	
		while (index < data.Length)
		{
			// no quote break cases
			if (!escapeMode)
			{ 
				if (data[index] == ',' || EOL(data, ref index)) { break; } 
			}
			// quote break cases
			else
			{
				// Inside quotes, a doubled quote keeps one quote byte and a single quote ends the
				// field; commas and line breaks are kept as data.
				if (data[index] == '\"') { index++; if (index >= data.Length || data[index] != '\"') { break; } }
			}

			// add a character
			bytes.Add(data[index]);
            index++;
		}
		return new UTF8Encoding().GetString(bytes.ToArray()); 
	}
}
