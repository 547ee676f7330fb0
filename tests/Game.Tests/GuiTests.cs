using UnityEngine;
using Xunit;

public class GuiTests
{
	[Fact]
	public void TwoActorsSayTheirLinesInTurnAndTheDialogEnds()
	{
		GuiHelpers.BootIntoEmptyLevel();
		GuiHelpers.MainCamera();
		Actor ken = GuiHelpers.Npc("Ken", new Vector3(-2.0f, 0.0f, 0.0f));
		// Ken is animated: enter, listen and exit clips take him back to his idle loop after the talk.
		ken._animation = Assets.Clips(ken.gameObject, 0.5f, "normal_enter_dialog", "normal_exit_dialog", "normal_idle_dialog", "normal_listen_dialog", "normal_talk_dialog");
		Actor guard = GuiHelpers.Npc("Guard", new Vector3(2.0f, 0.0f, 0.0f));
		DialogController dialog = Assets.Dialog(new GameObject("Dialog"),
			"{ \"script\": [ { \"npc\": 0, \"text\": \"test_dialog_01\" }, { \"npc\": 1, \"text\": \"test_dialog_02\" } ] }", new Actor[] { ken, guard });
		Engine.RunFrame();

		dialog.ActivateScene();
		Assert.True(dialog.DialogActive);
		Assert.Same(dialog, guard._controller);

		// Ken's box opens and shows his line word by word, then whole; the guard has said nothing yet.
		Assert.True(GuiHelpers.RunUntil(() => StoryHelpers.Drawn("Hello"), 60));
		Assert.False(StoryHelpers.Drawn("there."));
		Assert.True(GuiHelpers.RunUntil(() => StoryHelpers.Drawn("Hello there."), 60));
		Assert.False(StoryHelpers.Drawn("Good"));

		// The guard answers and Ken's box closes.
		Assert.True(GuiHelpers.RunUntil(() => StoryHelpers.Drawn("Good morning to you."), 300));
		Assert.False(StoryHelpers.Drawn("Hello there."));
		Assert.True(dialog.DialogActive);

		Assert.True(GuiHelpers.RunUntil(() => !dialog.DialogActive, 300));
		Assert.False(dialog.WasAborted);
		Engine.RunFrames(30);
		Assert.False(StoryHelpers.Drawn("Good morning to you."));
		Assert.True(ken._idle);
		Assert.True(ken._animation.IsPlaying("normal_idle_dialog"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheLayoutIsScaledToFitTheScreenAndCentredOnIt()
	{
		GuiHelpers.BootIntoEmptyLevel();
		GuiHelpers.MainCamera();
		try
		{
			// 4:3: the layout fills the width at 0.8, 1024×576 pixels, with bars of 96 pixels above and below.
			Screen.SetResolution(1024, 768, false);
			Engine.RunFrame();
			GuiHelpers.AssertRect(new Rect(0.0f, -120.0f, 1280.0f, 960.0f), PidGUI.ScreenArea);
			PidGUI.matrix = Matrix4x4.identity;
			GuiHelpers.AssertPoint(new Vector3(0.0f, 96.0f, 0.0f), GUI.matrix.MultiplyPoint(Vector3.zero));
			GuiHelpers.AssertPoint(new Vector3(1024.0f, 672.0f, 0.0f), GUI.matrix.MultiplyPoint(new Vector3(1280.0f, 720.0f, 0.0f)));
			GuiHelpers.AssertPoint(new Vector3(640.0f, 360.0f, 10.0f), PidGUI.WorldToScreenPoint(Vector3.zero));

			// 16:9 at 1.5: no bars; a point above the one the camera looks at is higher on the layout.
			Screen.SetResolution(1920, 1080, false);
			Engine.RunFrame();
			GuiHelpers.AssertRect(new Rect(0.0f, 0.0f, 1280.0f, 720.0f), PidGUI.ScreenArea);
			PidGUI.matrix = Matrix4x4.identity;
			GuiHelpers.AssertPoint(new Vector3(1920.0f, 1080.0f, 0.0f), GUI.matrix.MultiplyPoint(new Vector3(1280.0f, 720.0f, 0.0f)));
			float halfHeight = 10.0f * Mathf.Tan(30.0f * Mathf.Deg2Rad);
			GuiHelpers.AssertPoint(new Vector3(640.0f, 360.0f * (1.0f - 1.0f / halfHeight), 10.0f), PidGUI.WorldToScreenPoint(Vector3.up));
			Assert.Empty(Engine.Errors);
		}
		finally
		{
			Screen.SetResolution(1280, 720, false);
		}
	}

	[Fact]
	public void ATextBoxBreaksItsLinesAtTheCharacterLimitAndShowsOnlyTheRevealedWords()
	{
		GuiHelpers.BootIntoEmptyLevel();
		GUIStyle style = MM.Get._menuManager.GetStyle("dialog style");

		DialogManager.DialogBox box = DialogManager.GetTextBox("one two three four five six", "dialog style", 9, new Vector2(16.0f, 8.0f), false);

		Assert.Equal(new string[] { "one", "two\n", "three\n", "four", "five\n", "six" }, box._textOnScreen);
		Assert.Equal(box._textOnScreen.Length, box._currentWord);
		Assert.Equal(style.CalcSize(new GUIContent("four five")).x + 32.0f, box._rect.width, 3);
		Assert.Equal(4 * style.lineHeight + 16.0f, box._rect.height, 3);

		box._currentWord = 4;
		MM.Get._dialogManager.AddBox(box);
		Engine.RunFrame();
		Assert.True(StoryHelpers.Drawn("one two"));
		Assert.True(StoryHelpers.Drawn("three"));
		Assert.True(StoryHelpers.Drawn("four"));
		Assert.False(StoryHelpers.Drawn("four five"));
		Assert.False(StoryHelpers.Drawn("six"));

		// A box is shown only in the frames it is handed over.
		Engine.RunFrame();
		Assert.False(StoryHelpers.Drawn("one two"));
		Assert.Empty(Engine.Errors);
	}
}
