using UnityEngine;
using UnityEngine.Hosting;
using static Host.Build;

namespace Host
{
	/// <summary>Registers the scenes and the prefabs that the game's code loads.</summary>
	public static class Scenes
	{
		public static void Register()
		{
			Engine.RegisterScene("TitleScene", TitleScene.Build);
			Engine.RegisterScene("TransitionEndScene", TransitionEnd);
			Prefab("UI/Transition", Transition("Transition", "LoadNextScene", true));
			Popups.Register();
			Packages.Register();
			LevelScene.Register();
			Overworld.Register();
		}

		/// <summary>The scene change: a fade whose tween sends LoadNextScene (start) or DoneTransitioning (end).</summary>
		static GameObject Transition(string name, string callback, bool prefab)
		{
			GameObject go = prefab ? Engine.CreatePrefab(name) : Go(name);
			go.AddComponent<UISprite>().spriteName = "black";
			TransitionScene transition = go.AddComponent<TransitionScene>();
			transition.tween = Tween<TweenAlpha>(go, 0.5f, go, callback);
			return go;
		}

		static void TransitionEnd()
		{
			Transition("Transition", "DoneTransitioning", false);
		}

		/// <summary>The sound sources that AudioController plays through, and its music source, which MusicController mutes.</summary>
		public static GameObject Audio()
		{
			GameObject go = Go("AudioController");
			for (int i = 0; i < 4; i++)
			{
				Go("Source " + i, go).AddComponent<AudioSource>();
			}
			GameObject music = Engine.CreatePrefab("MusicSource");
			music.AddComponent<MusicController>().source = music.AddComponent<AudioSource>();
			go.AddComponent<AudioController>().musicSourcePrefab = music;
			return go;
		}
	}
}
