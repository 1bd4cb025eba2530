/*
 * Gives one group of lights and waypoints at a time the right of way. OnEnable opens the first
 * group and starts a loop. After each CycleTime the loop blinks the open group's green, shows
 * yellow, moves to the next group, shows red plus yellow, then opens it. Waypoints of closed
 * groups have Stop set, so vehicles halt there.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

[Serializable]
public class TrafficSet {
    public TrafficLight[] Lights;
    public TrafficWaypoint[] Waypoints;
}

public class TrafficManager : MonoBehaviour {
    private int _activeIdx = 0;
    public float CycleTime = 10;
    public TrafficSet[] Sets;

    private void BlinkGreen(bool off) {
        TrafficSet set = Sets[_activeIdx];
        foreach ( TrafficLight light in set.Lights ) {
            light.SetLights( false, false, !off );
        }
    }

    void OnEnable() {
        SetActiveSet();
        StartCoroutine( TrafficCycle() );
    }

    private void SetActiveSet() {
        // Skipped when Sets is null or the index is out of range.
        if ( Sets != null && _activeIdx< Sets.Length ) {
            for ( int i = 0;i < Sets.Length;i++ ) {
                TrafficSet set = Sets[i];
                foreach ( TrafficWaypoint tw in set.Waypoints ) {
                    tw.Stop = i != _activeIdx;
                }
                foreach ( TrafficLight tl in set.Lights ) {
                    if ( i == _activeIdx ) {
                        tl.SetGreen();
                    } else {
                        tl.SetRed();
                    }
                }
            }
        }
    }

    private void SetLights( bool red, bool yellow, bool green ) {
        TrafficSet set = Sets[_activeIdx];
        foreach ( TrafficLight light in set.Lights ) {
            light.SetLights( red, yellow, green );
        }
    }

    void Start() {
    }

    private IEnumerator TrafficCycle() {
        while ( true ) {
            yield return new WaitForSeconds( CycleTime );
            // 5 Times blinking green
            for ( int i = 0; i < 5; i++ ) {
                // Even passes turn green off, so the five passes give off, on, off, on, off over
                // 1.5 s, ending dark.
                BlinkGreen( i % 2 == 0 );
                yield return new WaitForSeconds( 0.3f );
            }
            // Standard cycle
            // Yellow for 500 ms
            SetLights( false, true, false );
            yield return new WaitForSeconds( 0.5f );
            // Next set
            _activeIdx++;
            // The old group's waypoints stay open until SetActiveSet runs. With the default
            // CycleTime, a full cycle takes 12.5 s.
            _activeIdx %= Sets.Length;
            SetLights( true, true, false );
            yield return new WaitForSeconds( 0.5f );
            //Green
            // Activate waypoints
            SetActiveSet();
        }
    }
}
