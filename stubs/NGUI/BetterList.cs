// Stand-in for NGUI 3.x: BetterList<T>, a growable array with a public size, as NGUI has it.
using System;
using System.Collections.Generic;

public class BetterList<T>
{
	public delegate int CompareFunc(T left, T right);

	public int size = 0;
	/// <summary>
	/// Private in this stub; NGUI exposes the backing array as the public field buffer.
	/// </summary>
	T[] mBuffer;

	public T this[int i] { get { return mBuffer[i]; } set { mBuffer[i] = value; } }

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < size; ++i) yield return mBuffer[i];
	}

	public void Add(T item)
	{
		if (mBuffer == null || size == mBuffer.Length) Array.Resize(ref mBuffer, Math.Max(size * 2, 32));
		mBuffer[size++] = item;
	}

	public void Clear() { size = 0; }

	public T Pop()
	{
		if (size == 0) return default(T);
		T val = mBuffer[--size];
		mBuffer[size] = default(T);
		return val;
	}

	public void RemoveAt(int index)
	{
		if (index < 0 || index >= size) return;
		--size;
		Array.Copy(mBuffer, index + 1, mBuffer, index, size - index);
		mBuffer[size] = default(T);
	}

	public bool Remove(T item)
	{
		EqualityComparer<T> comp = EqualityComparer<T>.Default;
		for (int i = 0; i < size; ++i)
			if (comp.Equals(mBuffer[i], item)) { RemoveAt(i); return true; }
		return false;
	}

	public void Sort(CompareFunc comparer)
	{
		for (int i = 1; i < size; ++i)
		{
			T x = mBuffer[i];
			int j = i - 1;
			for (; j >= 0 && comparer(mBuffer[j], x) > 0; --j) mBuffer[j + 1] = mBuffer[j];
			mBuffer[j + 1] = x;
		}
	}
}
