using UnityEngine;

/// <summary>
/// A glowing light sprite whose tint follows _color, so a script can fade it by setting the color.
/// </summary>
public class LightBall : MonoBehaviour
{
	public Color _color = Color.white;

	private Material _material;

	void Start()
	{
		_material = renderer.material;
	}

	void Update()
	{
		_material.SetColor("_TintColor", _color);
	}
}
