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
			Store();
			LevelScene.Register();
			Overworld.Register();
		}

		/// <summary>The billing inventory of the game's project: its four coin packs.</summary>
		static void Store()
		{
			string[] prices = { "$0.99", "$4.99", "$9.99", "$19.99" };
			Unibiller.Inventory.Clear();
			for (int i = 0; i < prices.Length; i++)
			{
				Unibiller.Inventory.Add(new PurchasableItem(CurrencyManager.CURRENCY_PACK_ID_PREFIX + (i + 1), prices[i]));
			}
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
