/*
 * Clears a trail renderer's trail by swapping it for a new TrailRenderer carrying the same shadow,
 * material, light probe, time and width settings.
 */
using UnityEngine;

public static class TrailRendererResetter
{
	public static void ResetTrailRenderer(TrailRenderer tr)
	{
		GameObject go = tr.gameObject;
		bool castShadows = tr.castShadows;
		bool receiveShadows = tr.receiveShadows;
		Material[] materials = tr.sharedMaterials;
		bool useLightProbes = tr.useLightProbes;
		Transform lightProbeAnchor = tr.lightProbeAnchor;
		float time = tr.time;
		float startWidth = tr.startWidth;
		float endWidth = tr.endWidth;
		
		// DestroyImmediate removes the old component at once; any setting not copied here takes
		// the new component's default.
		Object.DestroyImmediate(tr);
		tr = go.AddComponent<TrailRenderer>();
		tr.castShadows = castShadows;
		tr.receiveShadows = receiveShadows;
		tr.sharedMaterials = materials;
		tr.useLightProbes = useLightProbes;
		tr.lightProbeAnchor = lightProbeAnchor;
		tr.time = time;
		tr.startWidth = startWidth;
		tr.endWidth =  endWidth;
	}
}
