using UnityEngine;

/// <summary>
/// The black-hole distortion image effect that CameraBase.AttachBlackHoleShader adds to the
/// camera; BlackHoleController sets its shader parameters each frame (screen positions and radii
/// in pixels). The engine stand-in draws nothing, so it only holds its values.
/// </summary>
public class PidBlackHole : MonoBehaviour
{
	public Shader _shader;
	public Vector3 _blackHoleOffset;
	public float _blackHoleDistortMin;
	public float _blackHoleDistortMax;
	public float _blackHoleDistortPower;
	public Vector2 _noiseScaleA;
	public Vector2 _noiseScaleB;
	public float _blackHoleSchwarzschildMin;
	public float _blackHoleSchwarzschildMax;
	public float _blackHoleSchwarzschildPower;
	public float _blackHoleTwistMin;
	public float _blackHoleTwistMax;
	public float _blackHoleTwistPower;
	public float _blackHoleTwistSpeed;
	public float _blackHoleTwistFactor;
	public float _blackHolePullMin;
	public float _blackHolePullMax;
	public float _blackHolePullPower;
}
