/*
 * Carries cargo on the truck itself rather than as a separate object. Attaching hides the cargo's
 * own object, copies its material into the truck's cargo slot, shows VisualCargo and adds weight
 * to the rigidbody; detaching undoes each of these. _myCargo is a CargoBase on the truck, fetched
 * on first use.
 */
using UnityEngine;


public class LightTruck : VehicleInputManager
{
    public GameObject VisualCargo;

    private CargoBase _myCargo;
    /// <summary>
    /// Rigidbody mass before the cargo was added; DetachCargo restores it.
    /// </summary>
    private float _mass = 1500f;

    //Override
    public override void AttachCargo(CargoBase cb)
    {
        base.AttachCargo(cb);
        UnityEngine.Debug.Log("LightTruck...");
        cb.gameObject.SetActive(false);

        if (_myCargo == null)
        {
            _myCargo = GetComponent<CargoBase>();
        }

		LightCargo mc = _myCargo as LightCargo;
		if(mc != null && mc.CargoRenderer != null)
		{
			// Read through the overridden Cargo getter, which also locks the cargo center onto the
			// truck.
			LightCargo lc = Cargo as LightCargo;
			if(lc != null)
			{
				Material[] ms = mc.CargoRenderer.sharedMaterials;
				ms[mc.MaterialSlot] = lc.CargoRenderer.sharedMaterials[lc.MaterialSlot];
				mc.CargoRenderer.sharedMaterials = ms;
			}
		}

        if (VisualCargo != null)
        {
            VisualCargo.SetActive(true);
        }

        _mass = rigidbody.mass;
        // Adds three quarters of the job weight, so a 1500 kg truck with a 4000 kg job ends up at
        // 4500.
        rigidbody.mass = rigidbody.mass + (cb.Job.Weight * .75f);
    }

    //Override
    public override CargoBase DetachCargo()
    {
        CargoBase cb = base.DetachCargo();

        if (_myCargo == null)
        {
            _myCargo = GetComponent<CargoBase>();
        }

        LightCargo lc = _myCargo as LightCargo;
        if (lc != null && lc.CargoRenderer != null)
        {
			Material[] ms = lc.CargoRenderer.sharedMaterials;
            // Puts the empty-load material back into the truck's cargo slot.
            ms[lc.MaterialSlot] = lc.DefaultMaterial;
            lc.CargoRenderer.sharedMaterials = ms;
        }

        if (VisualCargo != null)
        {
            VisualCargo.SetActive(false);
        }

        rigidbody.mass = _mass;

        return cb;
    }

    //Override existing Cargo property
    public override CargoBase Cargo
    {
        get
        {
            if (_myCargo == null)
            {
                _myCargo = GetComponent<CargoBase>();
            }

            if (_cargo != null)
            {
                _cargo.CargoCenter = _myCargo.CargoCenter; //make sure that the cargo center is locked onto the vehicle
            }

            return base.Cargo;
        }
    }

}
