using UnityEngine;
using System.Collections.Generic;

public class SceneRecorder : MonoBehaviour
{
	private class RecordSample
	{
		public Vector3 pos;
		public Quaternion rot;
		public float time;

		public RecordSample( Vector3 p, Quaternion r, float t )
		{
			pos = p;
			rot = r;
			time = t;
		}
	}

	private bool _record;
	private float _startTime;
	private float _endTime;
	private float _offset;

	public bool Recursive = true;
	public Transform[] Objects;
	
	private Dictionary<Transform, List<RecordSample>> _samples;

	/**
	 * Adds a target to record
	 * i : t - the object to record
	 */
	private void Collect( Transform t )
	{
		_samples.Add(
			t,
			new List<RecordSample>()
			);

		if ( Recursive )
		{
			for ( int ti = 0; ti < t.childCount; ti++ )
				Collect( t.GetChild(ti) );
		}
	}

	/**
	 * Fixed-step update of the state
	 */
	void FixedUpdate()
	{
		if ( _record )
		{
			foreach ( Transform t in Samples.Keys )
			{
				Samples[t].Add( new RecordSample( t.position, t.rotation, Time.time ) );
			}
		}
	}

	/**
	 * Interpolation
	 */
	private void Interpolate( int idx1, int idx2, float t )
	{
		foreach ( Transform tr in Samples.Keys )
		{
			List<RecordSample> points = Samples[tr];
			tr.rotation = Quaternion.Slerp( points[idx1].rot, points[idx2].rot, t );
			tr.position = Vector3.Lerp( points[idx1].pos, points[idx2].pos, t );
		}
	}

	/**
	 * Starts recording with the given time shift
	 * i : offset - the shift in seconds
	 */
	public void Record( float offset = 0f )
	{
		_record = true;
		_startTime = Time.time - 0.02f + offset;

		foreach ( Transform t in Samples.Keys )
		{
			Samples[t].Clear();
		}

		if ( offset != 0f )
		{
			// adds the earlier values when there is a shift
			FixedUpdate();
			int lastSamplesCount = Mathf.RoundToInt( Mathf.Abs( offset / Time.fixedDeltaTime ) );
			foreach ( Transform t in Samples.Keys )
			{
				List<RecordSample> points = Samples[t];
				RecordSample last = points[points.Count - 1];
				last.time -= 0.02f + offset;

				// 1 frame filled
				for ( int i = points.Count; i < lastSamplesCount; i++ )
				{
					points.Add( new RecordSample( last.pos, last.rot, last.time ) );
				}
			}
		}

		// shifts the "broken" time of the sample
		FixedUpdate();
		foreach ( Transform t in Samples.Keys )
		{
			List<RecordSample> points = Samples[t];
			RecordSample last = points[points.Count - 1];
			last.time -= 0.02f;
		}

		enabled = true;
	}

	/**
	 * Freezes the shown animation at a point in [0;1]
	 */
	public void ShowTime( float time )
	{
		if ( Samples.Count > 0 )
		{
			float showTime = _startTime + ( _endTime - _startTime ) * time;
			List<RecordSample> points = Samples[transform];

			int startIndex = (int)( points.Count * time ) - 1;
			if ( startIndex < 0 )
				startIndex = 0;

			int endIndex = startIndex;
			if ( endIndex < points.Count - 1 )
				endIndex = startIndex + 1;

			float diff = points[endIndex].time - points[startIndex].time;
			float t = 0f;
			if ( diff > 0f )
				t = ( showTime - points[startIndex].time ) / diff;

			Interpolate( startIndex, endIndex, t );
		}
	}

	/**
	 * Stops recording
	 */
	public void Stop()
	{
		_record = false;
		_endTime = Time.time;
		enabled = false;
	}

	/**
	 * End point of the shown time
	 */
	public float EndTime
	{
		get { return _endTime; }
	}

	/**
	 * Map of the recorded points
	 */
	private Dictionary<Transform, List<RecordSample>> Samples
	{
		get
		{
			if ( _samples == null )
			{
				_samples = new Dictionary<Transform, List<RecordSample>>();

				foreach ( Transform t in Objects )
					Collect( t );
			}

			return _samples;
		}
	}

	/**
	 * Start point of the recording
	 */
	public float StartTime
	{
		get { return _startTime; }
	}
}
