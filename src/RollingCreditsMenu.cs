/*
 * Loads the rolling credits from a JSON config and builds one centred vertical arranger per
 * "group" entry. The groups are stacked downwards from half the target height, and "whitespace"
 * entries add gaps between them. Entries tagged with a different platform are skipped. Each
 * visible frame moves every group up by time times speed, and holding OK ramps the speed up to
 * four times. Cancel, or the last group scrolling above -50, ends the credits with a fade back to
 * the previous menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RollingCreditsMenu : MainMenuBase
{
	private bool _cancelled;

	private List<PidUIVerticalArranger> _vArrangers;

	private Hashtable _ht;

	private float _closeTime = float.NaN;

	/// <summary>
	/// Pixels per second, set by the "pixelspersecond" value in the config; it is 1 when that key
	/// is absent.
	/// </summary>
	private float _speed = 1f;

	/// <summary>
	/// Speed multiplier that moves between 1 and 4 while OK is held or released.
	/// </summary>
	private float _speedMod = 1f;

	/// <summary>
	/// Real time of the last visible frame; NaN until the first one.
	/// </summary>
	private float _last = float.NaN;

	public RollingCreditsMenu()
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Config/RollingCredits");
		// The decoded JSON numbers are doubles, which is why the reads below cast through double.
		this._ht = JSON.Decode(textAsset.bytes);
		this.SetUpMenu();
	}
	public override bool PlayAmbiance
	{
		get
		{
			return false;
		}
	}
	protected override void Start()
	{
	}
	protected void SetUpMenu()
	{
		this._vArrangers = new List<PidUIVerticalArranger>();
		float y = PidGUI.TargetResolution.y * 0.5f;
		if (this._ht.ContainsKey("pixelspersecond"))
		{
			this._speed = (float)((double)this._ht["pixelspersecond"]);
		}
		foreach (Hashtable entry in (ArrayList)this._ht["credits"])
		{
			if (entry.ContainsKey("platform"))
			{
				if (((string)entry["platform"]) == "ps3" && !Platform.IsPs3())
				{
					continue;
				}
				if (((string)entry["platform"]) == "xbox" && !Platform.IsXbox360())
				{
					continue;
				}
				if (((string)entry["platform"]) == "pc" && !Platform.IsPc())
				{
					continue;
				}
				// This is reached only for entries that were not skipped above; it throws when the
				// current platform is none of the three handled ones.
				if (!Platform.IsPc() && !Platform.IsPs3() && !Platform.IsXbox360())
				{
					throw new Exception("platform not implemented");
				}
			}
			if (((string)entry["type"]) == "whitespace")
			{
				// The gap is truncated to whole pixels.
				y += (float)((int)((double)entry["space"]));
			}
			else if (((string)entry["type"]) == "group")
			{
				// Each group covers the full UI area and centres its lines both ways; the zero
				// spacing puts consecutive lines edge to edge.
				PidUIVerticalArranger element = base.RegisterElement<PidUIVerticalArranger>(new PidUIVerticalArranger(PidGUI.UIArea, 0f, PidUIVerticalArranger.HAlign.CENTER, PidUIVerticalArranger.VAlign.COMPRESS_CENTER));
				Color color = Color.white;
				float size = 1f;
				// Colour and size entries change the settings for the name and image entries that
				// follow them in the same group.
				foreach (Hashtable groupEntry in (ArrayList)entry["group"])
				{
					if (((string)groupEntry["type"]) == "color")
					{
						color = new Color32((byte)((double)groupEntry["r"]), (byte)((double)groupEntry["g"]), (byte)((double)groupEntry["b"]), 255);
					}
					else if (((string)groupEntry["type"]) == "size")
					{
						size = (float)((double)groupEntry["value"]);
					}
					else if (((string)groupEntry["type"]) == "name")
					{
						element.AddElement<PidUITextElement>(MainMenuBase.DefaultTextElement((string)groupEntry["text"], size, color));
					}
					else if (((string)groupEntry["type"]) == "image")
					{
						Texture2D texture = (Texture2D)Resources.Load("Textures/" + ((string)groupEntry["texture"]));
						element.AddElement<PidUITextureRect>(new PidUITextureRect(texture, Color.white, new Rect(0f, 0f, (float)texture.width * size, (float)texture.height * size)));
					}
				}
				// Moves the group down by the running y plus half its height, then y moves past
				// the group's full height so the next entry starts below it.
				element.Position = element.Position + Vector2.up * (y + element.Size.y * 0.5f);
				y += element.Size.y;
				this._vArrangers.Add(element);
			}
		}
	}
	public override void InternalUpdate(Controller c)
	{
		// The end check uses the last group built: once its bottom edge is above -50, the credits
		// count as finished.
		if (c.GetButtonDown(InputLayout.Button.CANCEL) || this._vArrangers[this._vArrangers.Count - 1].UsedPosition.y + this._vArrangers[this._vArrangers.Count - 1].Size.y < -50f)
		{
			this._cancelled = true;
		}
		float dt = Time.realtimeSinceStartup - this._last;
		dt = Mathf.Min(dt, 0.1f);
		// Moves toward 4 while OK is held and back to 1 otherwise, at 5 units per second, so a
		// full change takes 0.6 s.
		this._speedMod = Mathf.MoveTowards(this._speedMod, (!c.GetButton(InputLayout.Button.OK)) ? 1f : 4f, dt * 5f);
		base.InternalUpdate(c);
	}
	protected override void VisibleUpdate(Controller c)
	{
		if (float.IsNaN(this._last))
		{
			this._last = Time.realtimeSinceStartup;
		}
		float dt = Time.realtimeSinceStartup - this._last;
		// Caps the step at 0.1 s, so one long frame moves the credits at most 0.1 * speed *
		// speedMod pixels.
		dt = Mathf.Min(dt, 0.1f);
		this._last = Time.realtimeSinceStartup;
		using (List<PidUIVerticalArranger>.Enumerator enumerator = this._vArrangers.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				PidUIVerticalArranger current = enumerator.Current;
				// Decreasing y moves the groups up the screen.
				current.Position -= dt * this._speed * this._speedMod * Vector2.up;
			}
		}
		if (float.IsNaN(this._closeTime))
		{
			// The first visible frame only records a time, so a cancel is acted on from the second
			// visible frame onward.
			this._closeTime = Time.realtimeSinceStartup;
		}
		else if (this._cancelled)
		{
			base.FadeToMenu(this.Previous);
			// Resets the close time and the cancel flag, so the next visible frames start the same
			// sequence again.
			this._closeTime = float.NaN;
			this._cancelled = false;
		}
		base.VisibleUpdate(c);
	}
}
