using UnityEngine;

public class CTSVehicle : VehicleInputManager {

	// trailer's towing point
	public Transform TrailerTowPoint;

	// current trailer
	private Trailer 	_trailer = null;
	
	/// <summary>
	/// Only one trailer is hitched at a time, and a call while one is attached does nothing. The
	/// truck is turned to the trailer's yaw before the offset is measured, because turning moves
	/// the tow point.
	/// </summary>
	public override void AttachCargo(CargoBase cb) {
		if (_trailer == null) {
			Trailer trailer = cb as Trailer;
			_trailer = trailer;

			// need to rotate the truck body to the trailer's direction.
			Vector3 rotY = _transf.rotation.eulerAngles;
			rotY.y = trailer.Transf.eulerAngles.y;
			_transf.rotation = Quaternion.Euler(rotY);

			// once the body rotated, adjust the position ..
			Vector3 delta = trailer.Anchor.position - TrailerTowPoint.position;

			// all right, moving the truck body here...
			_transf.Translate(delta,Space.World);

			// lock the trailer to the truck
			trailer.Joint.xMotion = ConfigurableJointMotion.Locked;
			trailer.Joint.yMotion = ConfigurableJointMotion.Locked;
			trailer.Joint.zMotion = ConfigurableJointMotion.Locked;
			// With the linear axes locked and the truck's rigidbody connected, the trailer anchor
			// is held to the truck.
			trailer.Joint.connectedBody = rigidbody;

			// disable trailer stand
			trailer.Stand.enabled = false;

			base.AttachCargo(cb);

			Debug.Log("CTSVehicle...");
		}
	}

	public override CargoBase DetachCargo() {
		// need to free the trailer
		if (_trailer != null) {
			// This reverses the joint and stand changes made in AttachCargo. The truck's pose is
			// left as it is.
			_trailer.Joint.xMotion = ConfigurableJointMotion.Free;
			_trailer.Joint.yMotion = ConfigurableJointMotion.Free;
			_trailer.Joint.zMotion = ConfigurableJointMotion.Free;
			_trailer.Joint.connectedBody = null;
			_trailer.Stand.enabled = true;
			_trailer = null;
		}

		return base.DetachCargo();
	}

	protected override void Start () {
		base.Start();
	}

	public Trailer Trailer {
		get { return _trailer; }
	}

}
