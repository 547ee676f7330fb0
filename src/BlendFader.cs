/*
 * Fades a set of UI elements in by scaling each element's original tint alpha with an eased curve
 * of t and drawing them from stored centres. Initialize must run before Render, because Render
 * only reads the snapshot Initialize takes. That snapshot is each element's colour, centre point,
 * scale and rotation, plus random offsets. Split is a static helper that can flatten elements into
 * their parts before they are handed to Initialize.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BlendFader : ICustomFader {

	private struct Component
	{
		public PidUIElement _element;
		public Color 		_originalColor;
		public Vector2 		_originalPos;
		public Vector2 		_offset;
		public float 		_rotationOffset;
		public Vector2 		_originalScale;
		public float 		_originalRotation;
	}
	private Component[] 	_components;
	
	public void Render(float t)
	{
		// Ease-out curve 1 - (1 - t)^2, so opacity rises quickly at first: t = 0 gives 0, t = 0.5
		// gives 0.75, and t = 1 gives the full original alpha.
		float alpha = 1.0f - Mathf.Pow(1.0f-t,2.0f);
		;
		foreach(Component component in _components)
		{
			Color color = component._originalColor;
			color.a *= alpha;
			component._element.Tint = color;
			component._element.Scale = component._originalScale;
			// The stored point is the element's centre, so half the current size is subtracted to
			// get back to the top-left corner that Position uses.
			component._element.Position = component._originalPos - component._element.Size * 0.5f;
			// Elements whose scaled area is 0.001 or less are skipped, so collapsed elements are
			// not drawn.
			if(component._element.Scale.x * component._element.Scale.y > 0.001f)
			{
				component._element.Render();
			}
		}
	}
	
	public void Initialize(ICollection<PidUIElement> input)
	{
		var tempitems = input;
		_components = new Component[tempitems.Count];
		int index = 0;
		foreach(PidUIElement element in tempitems)
		{
			// Updatable elements are advanced by an infinite time step with no controller before
			// their state is captured, so the snapshot reflects their end state.
			if(element is IPidUIUpdatable)
			{
				((IPidUIUpdatable)element).Update(null,Mathf.Infinity);
			}
			_components[index]._offset = new Vector2(UnityEngine.Random.Range(-70.0f, 70.0f),UnityEngine.Random.Range(-70.0f, 70.0f));
			_components[index]._rotationOffset = UnityEngine.Random.Range(-90.0f, 90.0f);
			_components[index]._element = element;
			_components[index]._originalColor = element.Tint;
			// The centre (top-left plus half the size) is stored rather than the corner, so Render
			// can position from the centre.
			_components[index]._originalPos = _components[index]._element.Position + _components[index]._element.Size * 0.5f;
			_components[index]._originalScale = _components[index]._element.Scale;
			_components[index]._originalRotation = _components[index]._element.Rotation;
			index++;
		}
	}
	
	public static ICollection<PidUIElement> Split(ICollection<PidUIElement> items)
	{
		// Each element's own Split result replaces it, or the element stays as a single entry when
		// Split returns null, and output order follows input order. For example, three items where
		// one splits into four parts give an output of six. When nothing split, the original
		// collection is returned unchanged.
		PidUIElement[][] splitElements = new PidUIElement[items.Count][];
		int index = 0, length = 0, splitIndex = 0;
		bool didSplit = false;
		foreach(PidUIElement element in items)
		{
			splitElements[index] = element.Split();
			if(splitElements[index] != null)
			{
				didSplit = true;
				length += splitElements[index].Length;
			}
			else
			{
				splitElements[index] = new PidUIElement[1]{element};
				length++;
			}
			index++;
		}
		PidUIElement[] output = new PidUIElement[length];
		foreach(PidUIElement[] element in splitElements)
		{
			if(element != null)
			{
				element.CopyTo(output,splitIndex);
				splitIndex += element.Length;
			}
		}
		
		if(!didSplit)
		{
			return items;
		}
		
		return output;
	}
}
