/*
 * Fills an engine spec display; its static helpers scan the torque curve and are also used by
 * LCDVehicle.
 */
using UnityEngine;

public class LCDEngine : MonoBehaviour
{
	public  UILabel Name;
	public  UILabel Power;
	public  UILabel Torque;
	public  UILabel ShiftTime;
	public  UILabel FuelConsumption;
	public  UILabel TankSize;

    /// <summary>
    /// Each curve point is rounded to an integer before the final scaling. Torque 2000 at 1200 rpm
    /// gives 2000*1200/9548.8 = 251.3, rounded to 251, and 251*1.359 = 341.1, rounded to 341.
    /// </summary>
    public static int GetMaxPower(EngineProperties ep)
    {
        int maxhp = 0;
        foreach (TorqueCurveData cd in ep.TorqueCurve)
        {
            int hp = Mathf.RoundToInt((cd.torque * cd.rpm) / 9548.8f);
            if (hp > maxhp)
            {
                maxhp = hp;
            }
        }
        return Mathf.RoundToInt(maxhp * 1.359f);
    }

    /// <summary>
    /// Takes the largest torque on the curve; an empty curve gives 0.
    /// </summary>
    public static int GetMaxTorque(EngineProperties ep)
    {
        int maxtq = 0;
        foreach (TorqueCurveData cd in ep.TorqueCurve)
        {
            if (cd.torque > maxtq)
            {
                maxtq = cd.torque;
            }
        }
        return maxtq;
    }

	public void SetEngine(EngineProperties ep)
	{
		// A null engine shows dash placeholders in every label.
		if (ep != null)
		{
			Name.text = ep.Name;
			Power.text = GetMaxPower(ep).ToString() + "HP";
			Torque.text = GetMaxTorque(ep).ToString() + "Nm";
			ShiftTime.text = "Shift time " + ep.ShiftTime.ToString() + "s";
			FuelConsumption.text = ep.FuelConsumption.ToString() +" L/100km";
			TankSize.text = "Tank " + ep.Tank.ToString() + "L";
		}
		else
		{
			Name.text = "-";
			Power.text = "-kw";
			Torque.text = "-Nm";
			ShiftTime.text = "Shift time -s";
			FuelConsumption.text = "-L/100km";
			TankSize.text = "Tank -L";
		}
	}
}
