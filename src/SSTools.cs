/*
 * Static helpers used across the game. They cover 2D and 3D geometry and projectile math,
 * password-based AES encryption of strings carried as Base64, and searches of the Transform
 * hierarchy. They also give lenient typed reads from an IDictionary whose numbers may arrive as
 * int, long, double or string, an MD5 hash and 32-bit rotation. None of them keep state.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

public class SSTools
{
	public delegate void Callback();
	public delegate void CallbackArg(object arg);
	public delegate bool IsCallbackArg(object arg);
	
	/// <summary>
	/// Squared distance in the plane, avoiding a square root. Example: (0,0) to (3,4) gives 25.
	/// </summary>
	public static float cDistanceSq(float x0, float y0, float x1, float y1)
	{
		float deltaX = Mathf.Abs(x0 - x1);
		float deltaY = Mathf.Abs(y0 - y1);
		return deltaX * deltaX + deltaY * deltaY;
	}
	
	/// <summary>
	/// Key and IV come from one Rfc2898DeriveBytes stream in order: the first KeySize/8 bytes form
	/// the key and the next BlockSize/8 bytes the IV. With AesManaged defaults that is 32 and 16.
	/// The same password and salt therefore always give the same key and IV. Encrypt derives them
	/// in the same order, which is what lets the two reverse each other.
	/// </summary>
	private static byte[] Decrypt(byte[] input, string password, byte[] salt)
	{
		Aes aes = new AesManaged();
		Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(password, salt);
		MemoryStream memoryStream = new MemoryStream();
		aes.Key = rfc.GetBytes(aes.KeySize / 8);
		aes.IV = rfc.GetBytes(aes.BlockSize / 8);
		
		CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(), CryptoStreamMode.Write);
		cryptoStream.Write(input, 0, input.Length);
		// Close flushes the final padded block into the MemoryStream. ToArray still works on the
		// closed MemoryStream.
		cryptoStream.Close();
		return memoryStream.ToArray();
	}
	
	/// <summary>
	/// Base64 decode, then decrypt, then read as UTF-8. Any failure, such as bad Base64 or a wrong
	/// password causing a padding error, is logged and yields null.
	/// </summary>
	public static string Decrypt(string input, string password, byte[] salt)
	{
		string value = null;
		try
		{
			value = Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(input), password, salt));
		}
		catch (Exception e)
		{
			Debug.Log(e.Message);
			value = null;
		}
		
		return value;
	}
	
	/// <summary>
	/// Returns the signed angle in degrees between the offset and its horizontal projection.
	/// Vector3.Angle gives 0..90 here, and the sign follows y. Example: one unit forward and one up
	/// gives 45, and one down gives -45.
	/// </summary>
	public static float ElevationAngle(Vector3 target, Vector3 origin)
	{
		Vector3 vector = target - origin;
		Vector3 horizontal = new Vector3(vector.x, 0f, vector.z);
		float angle = Vector3.Angle(vector, horizontal);
		if (angle > 90f)
		{
			angle -= 90f;
		}
		else if (angle < -90f)
		{
			angle -= 90f;
		}
		if (vector.y < 0f)
		{
			angle = -angle;
		}
		return angle;
	}
	
	private static byte[] Encrypt(byte[] input, string password, byte[] salt)
	{
		Aes aes = new AesManaged();
		Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(password, salt);
		MemoryStream memoryStream = new MemoryStream();
		aes.Key = rfc.GetBytes(aes.KeySize / 8);
		aes.IV = rfc.GetBytes(aes.BlockSize / 8);
		
		CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
		cryptoStream.Write(input, 0, input.Length);
		cryptoStream.Close();
		return memoryStream.ToArray();
	}
	
	/// <summary>
	/// UTF-8 encode, encrypt, then Base64. It returns null on any exception. Decrypt reverses it
	/// only with the same password and salt.
	/// </summary>
	public static string Encrypt(string input, string password, byte[] salt)
	{
		string value = null;
		try
		{
			value = Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(input), password, salt));
		}
		catch (Exception e)
		{
			Debug.Log(e.Message);
			value = null;
		}
		
		return value;
	}
	
	/// <summary>
	/// Depth-first search: each child is compared before its own children are searched, so the
	/// first match in that order wins. The parent itself is never compared.
	/// </summary>
	public static Transform FindChildTransform(string name, Transform parent, bool recursion = true)
	{
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform transform = parent.GetChild(i);
			if (transform.name == name)
			{
				return transform;
			}
			
			if (recursion == true && transform.childCount > 0)
			{
				Transform result = FindChildTransform(name, transform);
				if (result != null)
				{
					return result;
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Counts entries before the first null. Example: [a, b, null, c] gives 2. With no null it
	/// gives the full length.
	/// </summary>
	public static int GetArrayLength(object[] ar)
	{
		int i = 0;
		for(i = 0; i < ar.Length; i++)
		{
			if(ar[i] == null)
				return i;
		}
		return i;
	}
	
	public static string GetBase64(byte[] data)
	{
		return Convert.ToBase64String(data);
	}
	
	public static string GetBase64dux(byte[] data)
	{
		// To decode, each '~' must be turned back into '/' before GetBytes.
		return Convert.ToBase64String(data).Replace('/', '~');
	}
	
	public static byte[] GetBytes(string base64string)
	{
		return Convert.FromBase64String(base64string);
	}
	
	public static object GetDeviceDescription()
	{
		return SystemInfo.deviceModel + ", " + SystemInfo.graphicsDeviceName;
	}
	
	/// <summary>
	/// A missing key or null dict gives false. A bool is returned as is, and an int or long is true
	/// when nonzero. Anything else is parsed as a string, so "True" or "false" work, and
	/// non-strings or unparsable text give false.
	/// </summary>
	public static bool GetDictBool(string key, System.Collections.IDictionary dict)
	{
		if (dict == null)
		{
			return false;
		}
		
		if (!dict.Contains( key ))
		{
			return false;
		}
		
		bool b;
		object o = dict[key];
		if (o is bool)
		{
			return (bool)o;
		}
		else if (o is int)
		{
			/* happens on server */
			return (int)o == 0 ? false : true;
		}
		else if (o is long)
		{
			/* apprently server will return ints as long so try to parse that */
			return (long)o == 0 ? false : true;
		}
		/* not sure if this is true or false... on android it is returned as "bool" */
		return bool.TryParse(o as string, out b) == true ? b : false;
	}
	
	public static float GetDictFloat(string key, System.Collections.IDictionary dict)
	{
		if (dict != null && dict.Contains(key))
		{
			return GetFloat(dict[key]);
		}
		
		return 0f;
	}
	
	public static int GetDictInt(string key, System.Collections.IDictionary dict)
	{
		if (dict != null)
		{
			if (!dict.Contains( key ))
			{
				return 0;
			}
			
			int i;
			object o = dict[key];
			if (o is long)
			{
				// In the default unchecked context, a long outside int range keeps only its low 32
				// bits.
				return (int)(long)o;
			}
			else if (o is int)
			{
				return (int)o;
			}
			else if (int.TryParse(o as string, out i))
			{
				return i;
			}
		}
		
		return 0;
	}
	
	public static long GetDictLong(string key, System.Collections.IDictionary dict)
	{
		if (dict != null)
		{
			if (!dict.Contains( key ))
			{
				return 0;
			}
			
			long l;
			object o = dict[key];
			if (o is long)
			{
				return (long)o;
			}
			else if (o is int)
			{
				return (int)o;
			}
			else if (long.TryParse(o as string, out l))
			{
				return l;
			}
		}
		
		return 0;
	}
	
	public static string GetDictString(string key, System.Collections.IDictionary dict)
	{
		if (dict != null && dict.Contains(key))
		{
			// A present key with a non-string value yields null, while a missing key yields an
			// empty string.
			return dict[key] as string;
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Numeric boxes are unboxed by exact type. Otherwise the value is parsed as a string with the
	/// current culture, and anything else gives 0.
	/// </summary>
	public static float GetFloat(object val)
	{
		if (val is double)
		{
			return (float)(double)val;
		}
		
		if (val is float)
		{
			return (float)val;
		}
		
		if (val is long)
		{
			return (long)val;
		}
		
		if (val is int)
		{
			return (int)val;
		}
		
		float f;
		if (float.TryParse(val as string, out f))
		{
			return f;
		}
		
		return 0f;
	}
	
	public static byte[] GetMD5(string data)
	{
		MD5 md5Hasher = new MD5CryptoServiceProvider();
		// Returns the 16-byte MD5 digest of the UTF-8 bytes.
		return md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(data));
	}
	
	public static Vector3 GetProjectileSpeed(Vector3 target, Vector3 origin, float angle)
	{
		Vector3 relativePosition = target - origin;
		float height = relativePosition.y;
		relativePosition.y = 0f;
		float distance = relativePosition.magnitude;
		// Converts degrees to radians (π/180).
		float tanAngle = Mathf.Tan(angle * 0.01745329f);
		relativePosition.y = distance * tanAngle;
		// If the aim line at this angle passes below the target height, no speed can reach it, and
		// a fixed length-2 vector along the aim is returned instead.
		if (relativePosition.y < height)
			return 2f * relativePosition.normalized;
		
		// v² = g·d²·(1 + tan²θ) / (2·(d·tanθ − h)). Example: d = 10, θ = 45°, h = 0 and g = 9.81
		// give v² = 98.1, so a speed of about 9.9 along the 45° direction.
		float speedSq = Physics.gravity.magnitude * Mathf.Pow(distance, 2f) * (Mathf.Pow(tanAngle, 2f) + 1f) / (2f * (distance * tanAngle - height));
		return Mathf.Sqrt(speedSq) * relativePosition.normalized;
	}
	
	public static Vector3 GetQuadradicBezierArc(Vector3 p0, Vector3 p1, Vector3 c, float t)
	{
		// t = 0 gives p0, t = 1 gives p1, and t = 0.5 gives 0.25·p0 + 0.5·c + 0.25·p1. The curve
		// bends toward c without passing through it.
		return Mathf.Pow(1 - t, 2) * p0 + 2 * t * (1 - t) * c + Mathf.Pow(t, 2) * p1;
	}
	
	public static Transform GetRootTransform(Transform tf)
	{
		while (tf.parent != null)
		{
			tf = tf.parent;
		}
		return tf;
	}
	
	public static void IgnoreCollision(GameObject go, Collider col, bool ignore = true, bool recursive = true)
	{
		// Only an enabled collider on go is changed. The recursion below applies the same rule to
		// every descendant.
		Collider col1 = go.collider;
		if (col1 != null && col1.enabled == true)
		{
			Physics.IgnoreCollision(col1, col, ignore);
		}
		
		if (recursive == true)
		{
			Transform transf = go.transform;
			for (int i = 0; i < transf.childCount; i++)
			{
				IgnoreCollision(transf.GetChild(i).gameObject, col, ignore, recursive);
			}
		}
	}
	
	public static bool IsParentTransform(Transform tf, Transform parent)
	{
		// NOTE: will include tf.parent == tf
		while (tf != null)
		{
			if (tf == parent)
			{
				return true;
			}
			tf = tf.parent;
		}
		return false;
	}
	
	public static void LookAtTarget(Transform transf, Transform target)
	{
		Vector3 lookAt = target.position;
		// Uses the object's own height, so it turns only around the vertical axis.
		lookAt.y = transf.position.y;
		transf.LookAt(lookAt);
	}
	
	public static void PlayOneShot(AudioSource audio, AudioClip clip)
	{
		audio.volume = LocalPlayer.Instance().SoundFxVolume;
		audio.PlayOneShot(clip);
	}
	
	public static uint RotateLeft(uint value, int count)
	{
		// Example: RotateLeft(0x80000001, 1) gives 0x00000003. C# masks uint shift counts to 5
		// bits, so a count of 0 returns value unchanged.
		return (value << count) | (value >> (32 - count));
	}
	
	public static uint RotateRight(uint value, int count)
	{
		return (value >> count) | (value << (32 - count));
	}
}
