/*
 * Gates an NPC's movement and animation behind three flags: suspended, visible and dead. When no
 * next target exists, targets send an NPC back to a previously recorded target. IWNPCTarget also
 * exports a target's rounded position and next-target ids as IWNPCData, and IWNPCTargetPos pairs a
 * position with a target and an NPC.
 */
using UnityEngine;

public class IWNPCMovement : NPCMovement
{
    protected IWNPCTarget _prevTarget;
    protected bool _suspended = false;
    protected bool _visible = false;
    
    public IWNPCTarget PrevTarget {
        get {
            return _prevTarget;
        }
        set {
            _prevTarget = value;
        }
    }

    /// <summary>
    /// Both conditions must hold, so a visible but suspended NPC stays frozen.
    /// </summary>
    private bool IsEnabled()
    {
        return !_suspended && _visible;
    }
    
    public void Resume()
    {
        if (!_dead) {
            _suspended = false;
            Animator.enabled = IsEnabled();
        }
    }

    /// <summary>
    /// Reviving an NPC also clears any suspension through Resume; the flag setters below do nothing
    /// while dead.
    /// </summary>
    public override void SetDead(bool dead)
    {
        base.SetDead(dead);
        if (!dead) Resume();
    }
    
    public void SetVisible(bool vis)
    {
        if (!_dead) {
            _visible = vis;
            _animator.enabled = IsEnabled();
        }
    }
    
    public void Suspend()
    {
        if (!_dead) {
            _suspended = true;
            _animator.enabled = IsEnabled();
        }
    }
    
    /// <summary>
    /// base.Update runs only while running is allowed and the NPC is alive.
    /// </summary>
    protected override void Update()
    {
        if (IsEnabled() && !_dead) 
            base.Update();
    }
}

[ExecuteInEditMode]
public class IWNPCTarget : NPCMovementTarget
{
    private int _id;
    private Transform _transf;
    private bool _used;
    
    public int Id {
        get {
            return _id;
        }
        set {
            _id = value;
        }
    }

    public Transform Transf {
        get {
            if (_transf == null) _transf = transform;
            return _transf;
        }
    }

    public bool Used {
        get {
            return _used;
        }
        set {
            _used = value;
        }
    }
    
    public override void Begin(NPCMovement npc)
    {
        base.Begin(npc);
    }
    
    public override void Finish(NPCMovement npc)
    {
        base.Finish(npc);
    }

    /// <summary>
    /// When the base finds no next target, the NPC gets PrevTarget back; otherwise the NPC's
    /// LastTarget is recorded as PrevTarget first. Movers of other types get the base result
    /// unchanged.
    /// </summary>
    public override NPCMovementTarget GetNextTarget(NPCMovement npc)
    {
        IWNPCMovement npcm = npc as IWNPCMovement;
        if (npcm == null)
            return base.GetNextTarget(npc);
    
        NPCMovementTarget target = base.GetNextTarget(npc);
        if (target == null)
            return npcm.PrevTarget;

        npcm.PrevTarget = npcm.LastTarget as IWNPCTarget;
        return target;
    }

    /// <summary>
    /// Positions are rounded to whole units, and target ids are listed in NextTargets order.
    /// </summary>
    public IWNPCData GetNPCData()
    {
        IWNPCData ndata = new IWNPCData(_id);
        
        ndata.posx = Mathf.RoundToInt(Transf.localPosition.x);
        ndata.posy = Mathf.RoundToInt(Transf.localPosition.y);
        ndata.posz = Mathf.RoundToInt(Transf.localPosition.z);
        
        foreach (NPCMovementTarget t in NextTargets) {
            IWNPCTarget it = t as IWNPCTarget;
            ndata.targets.Add(it.Id);
        }
            
        return ndata;
    }
}

public class IWNPCTargetPos 
{
    public IWNPCMovement _npc;
    private Vector3 _pos;
    private IWNPCTarget _target;

    public IWNPCTargetPos(Vector3 pos, IWNPCTarget target)
    {
        _pos = pos;
        _target = target;
    }

    public IWNPCMovement NPC {
        get {
            return _npc;
        }
        set {
            _npc = value;
        }
    }

    public Vector3 Pos {
        get {
            return _pos;
        }
        set {
            _pos = value;
        }
    }

    public IWNPCTarget Target {
        get {
            return _target;
        }
        set {
            _target = value;
        }
    }
}
