/*
 * Draws a horizontal bar with a value strip and an echo strip over a background. The value rises
 * toward _target at one full bar per second. The echo jumps up with the value but eases down after
 * drops, showing what was just lost. Start locates the child meshes, records their starting widths
 * and positions, and sets colours and draw order; Update then rescales both strips each frame and
 * can bob the whole graphic. Optional delimiter marks split the bar into equal segments, and
 * SetAlpha fades every material together.
 */
using UnityEngine;

public class Lifebar : MonoBehaviour 
{
	public float _value = 1;
	public float _target;

	public int _delimiterMaxValue = 3;

	public bool _useDelimiter;

	public float _alpha = 0.75f;
	private float _currentAlpha;

	public float _echo = 1;
	public bool _float = true;

	public bool _hideFirstFame;

	public Color _colorValue;
	public Color _colorEcho;

	private Transform _graphics;
	private Transform _transformValue;
	private Transform _transformEcho;

	protected Material _materialBackground;
	protected Material _materialValue;
	protected Material _materialEcho;
	private Material _delimiterMaterial;
	private GameObject _delimiterHolder;

	private float  _valueStartX;
	private float  _valueStartWidth;
	private float  _echoStartX;
	private float  _echoStartWidth;

	private float _freq1;
	private float _freq2;
	private float _offset1;
	private float _offset2;

	private bool _deferred;
	private int _deferredCount;

	// Use this for initialization
	public virtual void Start()
	{
		_graphics = transform.FindChild("_Graphics");
		
		_transformValue = _graphics.FindChild("_value");
		_transformEcho = _graphics.FindChild("_echo");
		_transformEcho.localPosition = _transformValue.localPosition = Vector3.zero;

		_materialBackground = _graphics.FindChild("_background").GetComponent<MeshRenderer>().material;
		
		_materialValue = _transformValue.GetComponent<MeshRenderer>().material;
		_materialEcho = _transformEcho.GetComponent<MeshRenderer>().material;
		_materialValue.SetColor("_MainColor", _colorValue);
		_materialEcho.SetColor("_MainColor", _colorEcho);
		
		// Raising render queues draws the echo above the background and the value above the echo.
		_materialEcho.renderQueue = _materialEcho.renderQueue + 1;
		_materialValue.renderQueue = _materialValue.renderQueue + 2;

		_valueStartX = _transformValue.localPosition.x;
		_valueStartWidth = _transformValue.localScale.x;
		_echoStartX = _transformValue.localPosition.x;
		_echoStartWidth = _transformEcho.localScale.x;

		// The echo starts equal to the value, so nothing trails on the first frame.
		_echo = _value;

		_freq1 = Random.Range(1.0f, 1.5f);
		_freq2 = Random.Range(2.0f, 2.5f);
		_offset1 = Random.Range(0.0f, 100.0f);
		_offset2 = Random.Range(0.0f, 100.0f);

		// An alpha of -1 never matches a real request, so the first SetAlpha call always applies.
		_currentAlpha = -1;

		if(_useDelimiter)
		{
			CreateDelimiters(_delimiterMaxValue);
		}

		if(_hideFirstFame)
		{
			SetAlpha(0);
		}
	}

	public void CreateDelimiters(int count)
	{
		// If this is called before Start has found the graphics, the request is stored and Update
		// builds the marks on its next frame.
		if(_graphics == null)
		{
			_deferred = true;
			_deferredCount = count;
			return;
		}

		_useDelimiter = true;
		_delimiterMaxValue = count;
		// Calling again replaces the earlier marks.
		if(_delimiterHolder != null)
		{
			Destroy(_delimiterHolder);
		}
		_delimiterHolder = new GameObject("delimiters");
		_delimiterHolder.transform.parent = _graphics;
		_delimiterHolder.transform.localPosition = Vector3.zero;
		_delimiterHolder.transform.rotation = Quaternion.LookRotation(Vector3.forward);
		_delimiterHolder.transform.localScale = Vector3.one;
		
		Mesh mesh = _transformValue.GetComponent<MeshFilter>().sharedMesh;

		if(_delimiterMaterial == null)
		{
			Shader s = _transformValue.GetComponent<MeshRenderer>().material.shader;
			Color c = Color.black;
			c.a = 0.5f * _currentAlpha;
			_delimiterMaterial = new Material(s);
			_delimiterMaterial.renderQueue = _delimiterMaterial.renderQueue + 3;
			_delimiterMaterial.SetColor("_MainColor", c);
		}

		Vector3 localPositionStore = _transformValue.localPosition;
		Vector3 localScaleStore = _transformValue.localScale;
		

		// Each mark is placed while the value strip has a fixed zero position and a width of 3. It
		// is then moved to the holder, which keeps its world pose. Afterwards the strip's real
		// transform is restored, so the marks do not depend on the current fill.
		_transformValue.localPosition = Vector3.zero;
		_transformValue.localScale = new Vector3(3, 0.28f, 0);


		for (int i = 0; i < _delimiterMaxValue - 1 ; i++)
		{
			GameObject delimiter = new GameObject("delimiter");
			delimiter.layer = LayerMask.NameToLayer("TransparentFX");
			delimiter.transform.parent = _transformValue;

			MeshFilter filter = delimiter.AddComponent<MeshFilter>();
			filter.sharedMesh = mesh;

			MeshRenderer render = delimiter.AddComponent<MeshRenderer>();
			render.sharedMaterial = _delimiterMaterial;

			// Marks sit at equal fractions of the width; count 3 gives two marks, at local x -0.5
			// + 1/3 and -0.5 + 2/3.
			float t = (i + 1.0f) / (_delimiterMaxValue);

			delimiter.transform.localScale = new Vector3(0.01f, 1.0f, 0);
			delimiter.transform.localRotation = Quaternion.identity;
			delimiter.transform.localPosition = new Vector3(-0.5f + 1.0f * t, 0, 0);

			delimiter.transform.parent = _delimiterHolder.transform;
		}

		_transformValue.localPosition = localPositionStore;
		_transformValue.localScale = localScaleStore;
	}

	private const float DELIMITER_ALPHA = 0.5f;

	// Update is called once per frame
	public virtual void Update()
	{
		if(MM.Get._gameManager.IsPaused())
			return;

		float time = PidTimer._time;
		float deltaTime = PidTimer._deltaTime;

		if(_deferred)
		{
			_deferred = false;
			CreateDelimiters(_deferredCount);
		}

		if(_float)
		{
			_graphics.localPosition = Vector3.right * Mathf.Sin(time * _freq1 + _offset1) * 0.05f  +  Vector3.up * Mathf.Sin(time * _freq2 + _offset2) * 0.08f;
		}

		_value = Mathf.Clamp01(_value);
		_target = Mathf.Clamp01(_target);

		// The target only fills the bar upward. Once the value reaches it, the target resets to 0,
		// so lowering the bar means setting _value directly.
		if (_value < _target)
		{
			_value = Mathf.Min(_value + deltaTime * 1.0f, _target);
		}
		else
		{
			_target = 0;
		}

		// The echo follows increases instantly; above the value, it closes a fraction deltaTime*5
		// of the gap each frame.
		if(_echo < _value) _echo = _value;

		float c = Mathf.Max(_value, _target);

		if(_echo > c)
			_echo = Mathf.Lerp(_echo,c,deltaTime*5);

		_echo = Mathf.Clamp01(_echo);

		Vector3 v = _transformValue.localScale;
		v.x = _valueStartWidth * _value;
		_transformValue.localScale = v;
		v = _transformValue.localPosition;
		// Shifting by half the lost width keeps one end fixed. Value 0.5 halves the width and
		// moves the centre a quarter of the start width toward +x, so the +x edge stays put for a
		// mesh centred on its pivot.
		v.x = _valueStartX + (_valueStartWidth * 0.5f * (1 - _value)) ;
		_transformValue.localPosition = v;

		v = _transformEcho.localScale;
		v.x = _echoStartWidth * _echo;
		_transformEcho.localScale = v;
		v = _transformEcho.localPosition;
		v.x = _echoStartX +  (_echoStartWidth * 0.5f * (1 - _echo));
		_transformEcho.localPosition = v;
	}

	public virtual void SetAlpha(float a)
	{
		// Skips the work when the alpha is unchanged. The requested alpha is scaled by _alpha and
		// then multiplies each colour's own alpha; delimiters use half of it on black.
		if(!Mathf.Approximately(a, _currentAlpha))
		{
			_currentAlpha = a;
			a = a * _alpha;

			Color c = _colorValue;
			c.a *= a;
			_materialValue.SetColor("_MainColor", c);
			c = _colorEcho;
			c.a *= a;
			_materialEcho.SetColor("_MainColor", c);

			c = Color.white;
			c.a *= a;
			_materialBackground.SetColor("_MainColor", c);

			if(_delimiterMaterial != null)
			{
				c = Color.black;
				c.a = DELIMITER_ALPHA * a;
				_delimiterMaterial.SetColor("_MainColor", c);
			}
		}
	}
}
