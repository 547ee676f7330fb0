/*
 * Tests of path following and a bomb's blast radius. A Comet follows a five-point Spline built
 * under it. A QuadraticBezierCurve is evaluated by length over its segments. A bomb dropped at x =
 * 0 breaks a block within its radius but not one further out. The scene tests set up
 * RestHelpers.Managers so the game clock runs.
 */
using UnityEngine;
using Xunit;

public class RestTests
{
	[Fact]
	public void ACometTravelsItsSplineAtItsSpeedInUnitsASecond()
	{
		Fresh.Start();
		RestHelpers.Managers();
		GameObject comet = new GameObject("Comet");
		comet.transform.position = new Vector3(10f, 5f, 0f);
		GameObject spline = new GameObject("_Spline");
		spline.transform.parent = comet.transform;
		spline.transform.localPosition = Vector3.zero;
		for (int i = 0; i < 5; i++)
		{
			GameObject point = new GameObject("Point" + i);
			point.transform.parent = spline.transform;
			// Points 2 apart from local x 0 to 8 give a straight path 8 long.
			point.transform.localPosition = new Vector3(2f * i, 0f, 0f);
		}
		spline.AddComponent<Spline>();
		new GameObject("_Collision").transform.parent = comet.transform;
		comet.transform.Find("_Collision").gameObject.AddComponent<CollisionBehavior>();
		Comet c = comet.AddComponent<Comet>();
		// 0.25 of the 8 units is 2 in, so the first frame puts it at 10 + 2 = 12.
		c._splinePosition = 0.25f;
		c._speed = 2f;

		// Starts a quarter of the way along the 8 units, and moves 2 units in a second (its position
		// trails the spline by a frame).
		Engine.RunFrames(1);
		Assert.Equal(new Vector3(12f, 5f, 0f), comet.transform.position);
		Engine.RunFrames(60);
		// 60 frames at 2 units a second bring it near 14; the lower bound allows for the frame it
		// trails.
		Assert.InRange(comet.transform.position.x, 13.95f, 14f);
		Assert.Equal(5f, comet.transform.position.y, 3);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ABezierPathIsEvaluatedByLengthAcrossItsSegments()
	{
		QuadraticBezierCurve curve = new QuadraticBezierCurve();
		curve.AddSegment(Vector3.zero, new Vector3(0.5f, 0f, 0f), Vector3.right);
		// Segment 0 runs 0 to 1 (length 1) and segment 1 runs 1 to 4 (length 3), 4 in all.
		// Evaluate(0.5) lands 2 units along, in the second segment at x = 2.
		curve.AddSegment(Vector3.right, new Vector3(2.5f, 0f, 0f), new Vector3(4f, 0f, 0f));

		Vector3 position, tangent;
		curve.Evaluate(0.5f, out position, out tangent);

		Assert.Equal(4f, curve.GetLength(), 3);
		Assert.Equal(3f, curve.GetSegmentLength(1), 3);
		Assert.Equal(2f, position.x, 3);
		Assert.True(tangent.x > 0f);
	}

	[Fact]
	public void ABombsBlastBreaksWhatIsInItsRadiusAndNothingFurther()
	{
		Fresh.Start();
		RestHelpers.Managers();
		RestHelpers.Floor();
		GameObject near = RestHelpers.Block(1.5f);
		GameObject far = RestHelpers.Block(4f);
		Bomb bomb = RestHelpers.Throw<Bomb>("Bomb", 0f);

		Engine.RunFrames(60);

		// Unity's == reports a destroyed object as null; _chainDestroy makes the broken block
		// destroy itself.
		Assert.True(bomb == null);
		Assert.True(near == null);
		Assert.True(far != null);
		Assert.Empty(Engine.Errors);
	}
}
