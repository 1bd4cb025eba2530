/*
 * A cargo carrier attached by a ConfigurableJoint that Awake finds or creates with all motion
 * locked. Cargo objects are parented to the trailer at its origin and unparented on detach.
 * Assigning a Job raises the rigidbody mass above the cached base mass by half the job's weight,
 * and Reset restores the default material slot.
 */
using System;
using UnityEngine;

public class Trailer : CargoBase
{
	public TrailerType Type;
	public Collider Stand;
	//Render will be changed on cargo pickup
	public Renderer Renderer;
	public Material DefaultMaterial;
	public int DefaultMaterialSlot;

	#region Public

    public void AttachCargo(GameObject x)
    {        
        // Snaps the cargo to the trailer's origin and orientation as a child.
        _cargo = x;
        x.transform.parent = transform;
        x.transform.localPosition = Vector3.zero;
        x.transform.localRotation = Quaternion.identity;
    }

    public override int BaseType()
    {
        return (int)Type;
    }

    public override GameObject DetachCargo()
    {
        // Returns the cargo, or null if there is none, and clears the stored reference.
        if (_cargo != null)
        {
            _cargo.transform.parent = null;
        }

        var tmp = _cargo;
        _cargo = null;
        return tmp;
    }

    public override bool IsVisibleCargo()
    {
        return true;
    }

    public override void Reset()
    {
        base.Reset();

        if (Renderer == null) return;
        // The material array is copied, edited and assigned back, because changing an element of
        // the returned array does not update the renderer.
        var mats = Renderer.sharedMaterials;
        mats[DefaultMaterialSlot] = DefaultMaterial;
        Renderer.sharedMaterials = mats;
    }

	#endregion

    #region Private

    void Awake()
    {
		_joint = GetComponent<ConfigurableJoint>();
        if(_joint == null)
        {
            //Create default joint
            _joint = gameObject.AddComponent<ConfigurableJoint>();
            // The default joint locks all linear and angular motion.
            _joint.xMotion = ConfigurableJointMotion.Locked;
            _joint.yMotion = ConfigurableJointMotion.Locked;
            _joint.zMotion = ConfigurableJointMotion.Locked;
            _joint.angularXMotion = ConfigurableJointMotion.Locked;
            _joint.angularYMotion = ConfigurableJointMotion.Locked;
            _joint.angularZMotion = ConfigurableJointMotion.Locked;
        }        
    }

    #endregion

    #region Properties
    public ConfigurableJoint Joint
    {
        get { return _joint; }
    }

    protected float Mass
    {
        // Caches the rigidbody mass on first read, which happens before the Job setter changes it,
        // so the base mass stays fixed. A mass of exactly zero is read again each time.
        get
        {
            //cache mass
            if (_mass == 0) _mass = rigidbody.mass;
            return _mass;
        }
    }
    #endregion

    #region Fields

    ConfigurableJoint _joint;

    public override Job Job
    {
        get
        {
            return base.Job;
        }
        set
        {
            base.Job = value;

            // For example, a base mass of 1000 with a job weight of 400 gives 1200, and a null job
            // restores 1000.
            if(value != null)
            {
                //use mass multiplayer
                rigidbody.mass = Mass + (value.Weight * 0.5f);
            }
            else
            {
                rigidbody.mass = Mass;
            }
        }
    }

	GameObject _cargo;
    float _mass;

    #endregion
}
