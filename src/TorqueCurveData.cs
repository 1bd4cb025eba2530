/*
 * Serializable pairing of one integer rpm with one integer torque.
 */
using System;

[Serializable()]
public class TorqueCurveData {
	public int rpm;
	public int torque;
}
