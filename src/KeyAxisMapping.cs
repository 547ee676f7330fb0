/*
 * Holds one input binding, either a Unity KeyCode or an axis name stored with a leading '+' or '-'
 * for its direction. ToString writes it as a short string and ParseString reads that string back.
 * A _key of 0 marks the binding as an axis binding, and Valid is false when there is neither an
 * axis name nor a key.
 */
using UnityEngine;
using System;

public struct KeyAxisMapping {

	private KeyCode _key;
	private String _axis;
	
	public KeyAxisMapping(KeyCode kc)
	{
		_key = kc;
		_axis = String.Empty;
	}
	
	public KeyAxisMapping(String axis, bool positive) {
		if(positive) _axis = "+" + axis;
		else _axis = "-" + axis;
		
		_key = 0;
	}
	
	public bool     Equals  (KeyAxisMapping p)
	{
		// Two axis bindings match only if the sign matches as well, so "+X" and "-X" differ. In
		// every other case only the keys are compared.
		if(_key == 0 && p._key == 0) return _axis == p._axis;
		return _key == p._key;
	}
	
	public override string ToString ()
	{
		if(_key == 0) return _axis;
		// This shortens joystick names, so Joystick1Button3 becomes J1B3.
		return _key.ToString().Replace("Joystick", "J").Replace("Button", "B");
	}
	
	public static KeyAxisMapping ParseString(string s)
	{
		if(s.Length > 0 && s[0] == '+') 
		{
			return new KeyAxisMapping(s.Substring(1), true);
		} 
		else if(s.Length > 0 && s[0] == '-') 
		{
			return new KeyAxisMapping(s.Substring(1), false);
		}
		else if(s.Length > 0) 
		{
			try {
				if(Enum.IsDefined(typeof(KeyCode), s))
					return new KeyAxisMapping((KeyCode)Enum.Parse(typeof(KeyCode), s));
				// This expands a short name back to its full form, so "J1B3" becomes
				// "Joystick1Button3". A name that is still not a KeyCode makes Enum.Parse throw,
				// and the catch returns an invalid binding.
				string parse = s.Replace("J", "Joystick").Replace("B", "Button");
				return new KeyAxisMapping((KeyCode)Enum.Parse(typeof(KeyCode), parse));
			}
			catch {
				return new KeyAxisMapping(0);
			}
		}
		return new KeyAxisMapping(0);
	}
	
	public bool Valid { get { return _axis.Length > 0 || _key != 0; } }
	
	public KeyCode Key { get { return _key; } }
	
	public string Axis
	{
		get 
		{ 
			if(_axis.Length > 0) return _axis.Substring(1);
			return String.Empty;
		} 
	}
	
	public bool AxisPositive
	{
		get 
		{
			if(_axis.Length > 0 && _axis[0] == '+') return true;
			if(_axis.Length > 0 && _axis[0] == '-') return false;
			return false;
		}
	}
}
