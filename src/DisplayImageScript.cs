using UnityEngine;


public class DisplayImageScript : MonoBehaviour
{
	public Texture2D _image;
	private bool _show = false;
	private float _timer = 0.0f;

	void OnDrawGizmos()
	{
		if (EditorInterface.Get._layerGameplay)
			Gizmos.DrawIcon(this.transform.position, "Text");
	}

	void OnGUI()
	{
		if (_show)
		{
			float xSize = _image.width;
			float ySize = _image.height;
			float yBorder = 10;
			// Centred horizontally on a 1280x720 layout and lifted 10 units off the bottom edge; a
			// 200x100 image lands at x 540, y 610.
			Rect rect = new Rect(1280 / 2 - xSize / 2, 720 - ySize - yBorder, xSize, ySize);
			PidGUI.DrawTexture(rect,_image);
		}
	}

	public void OnActivateEvent(EventAction ea)
	{
		if (ea.eventType == EventAction.EventActionType.Activate)
		{
			ShowText(true);
			_timer = -1.0f; // negative timer indicates that this object is activated and will not also run on deactivation
		}
		else if (ea.eventType == EventAction.EventActionType.Deactivate)
		{
			_timer = 0.5f; // timer gives a buffer so that ON event does not cancel OFF event.
		}
	}

	// Use this for initialization
	void Start()
	{
		if (_image == null)
			Debug.LogError("No image was set on DisplayImageScript.");
		ShowText(false);
	}

	// Update is called once per frame
	void Update()
	{
		// Only a positive timer counts down, so the -1 set on activation keeps the image up until
		// a later Deactivate starts the 0.5 second delay.
		if (_timer > 0.0f)
		{
			_timer -= PidTimer._deltaTime;
			if (_timer < 0.0f)
			{
				_timer = 0.0f;
				ShowText(false);
			}
		}
	}

	private void ShowText(bool visible)
	{
		_show = visible;
	}
}
