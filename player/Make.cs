// Small builders the scenes use to make objects the way Unity's scene files would hold them.
using UnityEngine;

namespace Player
{
	public static class Make
	{
		public static GameObject Object(string name, Transform parent)
		{
			GameObject go = new GameObject(name);
			// A null parent leaves the object at the scene root.
			if (parent != null) go.transform.parent = parent;
			return go;
		}

		public static T Add<T>(string name, Transform parent) where T : Component
		{
			return Object(name, parent).AddComponent<T>();
		}

		public static UILabel Label(string name, Transform parent, string text)
		{
			UILabel l = Add<UILabel>(name, parent);
			l.text = text;
			return l;
		}

		public static UILabel Text(string name, Transform parent) { return Label(name, parent, string.Empty); }

		public static Material Mat(string name, string shader = "Diffuse")
		{
			// A non-null name creates a Shader carrying only that name; passing null gives a
			// material with no shader.
			return new Material(shader == null ? null : new Shader { name = shader }) { name = name };
		}

		// A visible part: a mesh of the given vertices drawn with the given materials.
		public static Renderer Part(GameObject go, Vector3[] vertices, params Material[] materials)
		{
			// The mesh gets only vertices, named after the object.
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = go.name, vertices = vertices };
			Renderer r = go.AddComponent<MeshRenderer>();
			r.sharedMaterials = materials;
			return r;
		}

		public static Renderer Part(string name, Transform parent, params Material[] materials)
		{
			// An empty vertex array: a named part with materials and nothing to draw.
			return Part(Object(name, parent), new Vector3[0], materials);
		}

		// A panel whose alpha a TweenAlpha drives; the scripts play it, so it starts still.
		public static TweenAlpha Fader(string name, Transform parent, float from, float to)
		{
			// The panel and its TweenAlpha share one object.
			TweenAlpha t = Add<UIPanel>(name, parent).gameObject.AddComponent<TweenAlpha>();
			t.from = from;
			t.to = to;
			t.duration = 0.25f;
			t.enabled = false;
			return t;
		}

		// A hidden dialog on its own panel, which its TweenAlpha fades in when shown.
		public static T Dialog<T>(string name, Transform parent) where T : MonoBehaviour
		{
			T dialog = Fader(name, parent, 0f, 1f).gameObject.AddComponent<T>();
			// The dialog starts inactive.
			dialog.gameObject.SetActive(false);
			return dialog;
		}

		public static void MessageBox(Transform ui)
		{
			MessageManager messages = Add<MessageManager>("Messages", ui);
			MessageUI box = Dialog<MessageUI>("MessageBox", messages.transform);
			Transform d = box.transform;
			box.Title = Text("MessageTitle", d);
			box.Message = Text("MessageText", d);
			// The OK text is a child of the OK button, which calls box.OnOk.
			box.OkLabel = Label("MessageOkText", Button("MessageOk", d, box.OnOk).transform, "OK");
			messages.Message = box;
		}

		public static BuyFuelUI BuyFuel(Transform parent)
		{
			BuyFuelUI fuel = Dialog<BuyFuelUI>("BuyFuel", parent);
			Transform d = fuel.transform;
			fuel.Liters = Text("FuelLiters", d);
			fuel.Price = Text("FuelPrice", d);
			fuel.Tank = Add<UISlider>("FuelTank", d);
			// Each change of the slider calls OnFuelAmountChanged.
			fuel.Tank.onChange.Add(new EventDelegate(fuel.OnFuelAmountChanged));
			UIButton ad = Button("FuelAd", d, fuel.SetAdsValues);
			ad.gameObject.AddComponent<UISprite>();
			fuel.PayAdsLbl = Text("FuelAdText", ad.transform);
			Button("FuelPay", d, fuel.OnBuyMoney);
			Button("FuelCancel", d, fuel.OnBuyCancel);
			return fuel;
		}

		public static SSNotification Notification(Transform parent)
		{
			UILabel l = Label("Notification", parent, string.Empty);
			l.transform.localPosition = new Vector3(0f, 300f, 0f);
			// The slide tween is present but disabled.
			l.gameObject.AddComponent<TweenPosition>().enabled = false;
			return l.gameObject.AddComponent<SSNotification>();
		}

		public static UIButton Button(string name, Transform parent, EventDelegate.Callback onClick)
		{
			UIButton b = Add<UIButton>(name, parent);
			// The collider lets Host.Click accept the button by name.
			b.gameObject.AddComponent<BoxCollider>();
			// A null callback leaves onClick empty.
			if (onClick != null) b.onClick.Add(new EventDelegate(onClick));
			return b;
		}
	}
}
