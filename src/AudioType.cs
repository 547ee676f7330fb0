/*
 * Describes how a sound plays: category, base volume, priority, 3D distance range and pitch
 * offset. SetUp stores a category and overwrites the other fields with that category's preset;
 * until SetUp is called, the fields keep their initial values. Every preset sets pitch offset 0
 * and volume 0.5, except Auxiliary, which sets volume 0, so such sounds are silent unless changed
 * afterward.
 */
using UnityEngine;

public class AudioType
{
	public enum Category { Ambience, AmbientEffect, Effect, Foley, Music, Dialouge, Enemy, ItemsKurt, Interface, DynamicObjects, Auxiliary, UpsellMusic };

	public string _name;
	public float _pitchOffset;
	public Category _category = Category.Auxiliary;
	public float _volume = 0.5f;
	/// <summary>
	/// Higher means more important; AudioObject gives the AudioSource 255 minus this value.
	/// </summary>
	public int _priority = 128;
	/// <summary>
	/// The distance pair sets the AudioSource range; AudioObject widens the maximum by the camera's
	/// distance past 34.
	/// </summary>
	public float _minDistance = 5.0f;
	public float _maxDistance = 25.0f;

	public void SetUp(Category c)
	{
		_category = c;

		switch (_category)
		{
			// Ambience, Music, Interface and UpsellMusic share priority 255 and the 20–50 range;
			// Dialouge differs only by priority 250.
			case Category.Ambience:
				_volume = 0.5f;
				_priority = 255;
				_minDistance = 20.0f;
				_maxDistance = 50.0f;
				_pitchOffset = 0.0f;
				break;
			case Category.AmbientEffect:
				_volume = 0.5f;
				_priority = 100;
				_minDistance = 4.0f;
				_maxDistance = 8.0f;
				_pitchOffset = 0.0f;
				break;
			case Category.Effect:
				_volume = 0.5f;
				_priority = 128;
				_minDistance = 4.0f;
				_maxDistance = 10.0f;
				_pitchOffset = 0.0f;
				break;
			case Category.Foley:
				_volume = 0.5f;
				_priority = 110;
				_minDistance = 4.0f;
				_maxDistance = 10.0f;
				_pitchOffset = 0.0f;
				break;
			case Category.Music:
				_volume = 0.5f;
				_priority = 255;
				_minDistance = 20.0f;
				_maxDistance = 50.0f;
				_pitchOffset = 0.0f;
				break;
			case Category.Dialouge:
				_volume = 0.5f;
				_priority = 250;
				_minDistance = 20.0f;
				_maxDistance = 50.0f;
				_pitchOffset = 0.0f;
				break;
			case Category.Enemy:
				_volume = 0.5f;
				_priority = 140;
				_minDistance = 4.0f;
				_maxDistance = 13.0f;
				_pitchOffset = 0.0f;
				break;
			case Category.ItemsKurt:
				_volume = 0.5f;
				_priority = 160;
				_minDistance = 4.0f;
				_maxDistance = 15.0f;
				_pitchOffset = 0.0f;
				break;
			case Category.Interface:
				_volume = 0.5f;
				_priority = 255;
				_minDistance = 20.0f;
				_maxDistance = 50.0f;
				_pitchOffset = 0.0f;
				break;
			case Category.DynamicObjects:
				_volume = 0.5f;
				_priority = 160;
				_minDistance = 4.0f;
				_maxDistance = 15.0f;
				_pitchOffset = 0.0f;
				break;
			case Category.Auxiliary:
				_volume = 0.0f;
				_priority = 128;
				_minDistance = 4.0f;
				_maxDistance = 10.0f;
				_pitchOffset = 0.0f;
				break;
			case Category.UpsellMusic:
				_volume = 0.5f;
				_priority = 255;
				_minDistance = 20.0f;
				_maxDistance = 50.0f;
				_pitchOffset = 0.0f;
				break;
		}
	}
}
