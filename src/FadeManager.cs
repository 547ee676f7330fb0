/*
 * Runs queued fades one at a time and paints full-screen overlays from them. InternalUpdate
 * advances only the head fade and dequeues it once it is Done. OnGUI is registered as a GUI hook
 * in Initialize and freed in OnDestroy; it draws the background color with alpha equal to 1 minus
 * the head fade's value, then draws a flash rectangle on top.
 */
using System.Collections.Generic;
using UnityEngine;

public class FadeManager : TempManager
{
   public Color _flashColor = Color.white;
   
   float _lastFadeEnd = 0.0F;
   Queue<Fade> _fade = new Queue<Fade>();
   float _whiteFlashAlpha = 0.0F;
   
   public float Flash
   {
      set { _whiteFlashAlpha = value;}
      get { return _whiteFlashAlpha; }
   }
   
   
   public override void Initialize(string levelName)
   {
      MM.Get.RegisterGUIHook(105, OnGUI);
   }
   
   public override void InternalUpdate(float time, float deltaTime)
   {
      if(_fade.Count > 0)
      {
         _fade.Peek().Update();
         if(_fade.Peek().Done() == true) 
         {
            // Keeps the final cover so OnGUI can hold it. A completed fade-out ends at value 0,
            // which gives 1 and a fully covered screen until the next fade. A completed fade-in
            // gives 0, so nothing is drawn.
            _lastFadeEnd = 1 - _fade.Peek().value;
            _fade.Dequeue();
         }
      }
   }
   
   public void OnGUI()
   {
      if (_fade.Count > 0)
      {
         if (0.0f < PidGUI.color.a)
         {
            PidGUI.DrawRect(PidGUI.ScreenArea, new Color(PidGUI.BackgroundColor.r, PidGUI.BackgroundColor.g, PidGUI.BackgroundColor.b, 1.0F - _fade.Peek().value));       
         }
      }
      else
      {
         if (_lastFadeEnd > 0.0f)
         {
            PidGUI.DrawRect(PidGUI.ScreenArea, new Color(PidGUI.BackgroundColor.r, PidGUI.BackgroundColor.g, PidGUI.BackgroundColor.b, _lastFadeEnd)); 
         }
      }

      if (_whiteFlashAlpha > 0.0f)
      {
         PidGUI.DrawRect(PidGUI.ScreenArea, new Color(_flashColor.r, 
                                      _flashColor.g, 
                                      _flashColor.b, _whiteFlashAlpha));
      }
   }
   
   public void StartFade(Fade.FadeState fadeState, float fadeTime, Fade.FadeFunc doneCallback)
   {
      Fade f = new Fade();
      f.Start(fadeState, fadeTime, doneCallback);
      _fade.Enqueue(f);
   }
   
   
   public override void OnDestroy()
   {
      MM.Get.FreeGUIHook(OnGUI);
   }
}
