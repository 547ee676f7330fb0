/*
 * Extends TriggerScript so that a player standing in the trigger must press Throw to fire
 * eventEnter. It also draws a button icon over each player inside.
 */
using UnityEngine;

public class InteractTriggerScript : TriggerScript
{
	private bool isInside = false;
	private bool buttonState = false;
	public int button;
	public Texture2D image;
	public float imageSize = 25;

	// Use this for initialization
	public override void Start()
	{
		base.Start();
		// Falls back to a controller icon from Resources when no image is assigned.
		if (image == null)
			image = (Texture2D)Resources.Load("Textures/Controller/Button_X_360");
	}

	void OnGUI()
	{
		if (_playersInside.Count > 0)
		{	// Draw action button above player's head 
			foreach (PlayerBase p in _playersInside)
			{
				Vector3 screenPos = p.transform.position;
				screenPos.y += 1.7f;
				screenPos.x += 0.3f;
				screenPos = PidGUI.WorldToScreenPoint(screenPos);

				// Centres the icon horizontally on the projected point and lifts it by its own
				// height.
				screenPos.x -= imageSize / 2;
				screenPos.y -= imageSize;
				Rect r = new Rect(screenPos.x, screenPos.y, imageSize, imageSize);
				PidGUI.DrawTexture(r, image);
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (triggerActive)
		{
			bool hasAttracted;
			bool hasRepelled;
			CheckTrigger(out hasRepelled, out hasAttracted);
			
			isInside = _playersInside.Count > 0;
	
			// Enter
			if (isInside)
			{
				// buttonState is forced to true while nobody is inside. A button already held when
				// a player enters must therefore be released and pressed again before eventEnter
				// fires.
				if (!buttonState)
				{
					buttonState = Input.GetButton("Throw");
					if (buttonState)
					{
						TriggerEvent(eventEnter);
					}
				}
				else
					buttonState = Input.GetButton("Throw");
			}
			else
				buttonState = true;
		}
	}
}
