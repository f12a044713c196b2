/*
 * Moves a character between cells of the active dungeon grid. A public MoveToCell call runs A*
 * from the cell under the transform, and SetPath turns the resulting nodes into parallel lists of
 * world points and cells. Update then slides the transform along that polyline by the character's
 * speed and passes each crossed cell to EnterCell. EnterCell reserves that cell, raises
 * OnCellEntered, and either stops or re-plans toward targetCell, after which PrepareNextCell
 * reserves the following cell and starts a turn toward it. Charge, Teleport and the MoveToCell
 * coroutine move along curves instead of a path and finish by entering the target cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

public class CharacterMovement2 : MonoBehaviour
{
    /// <summary>
    /// Current direction of the character.
    /// </summary>
    public NeighborMask currentDirection = NeighborMask.North;

    /// <summary>
    /// Event that triggers when the character stops moving.
    /// </summary>
    public event System.Action OnStop;

    /// <summary>
    /// Event that triggers when the character starts moving.
    /// </summary>
    public event System.Action OnStartMove;

    /// <summary>
    /// Receives the entered cell and a fresh MovementArgs; if a handler sets a stop request on
    /// args, EnterCell clears targetCell and stops before any re-planning.
    /// </summary>
    public delegate void CellHandler(Cell cell, MovementArgs args);

    /// <summary>
    /// Event that triggers when the character moves to a new cell.
    /// </summary>
    public event CellHandler OnCellEntered;

    /// <summary>
    /// Represents if the character is currently moving.
    /// </summary>
    public bool IsMoving => path != null;

    /// <summary>
    /// Represents if the character is currently turning.
    /// </summary>
    public bool IsTurning => isTurning;

    /// <summary>
    /// Represents if the character is allowed to move.
    /// </summary>
    public bool canMove = true;

    /// <summary>
    /// Turn speed for the vertical axis.
    /// </summary>
    public float turnSpeed = 180;

    /// <summary>
    /// List of reserved cells.
    /// </summary>
    private readonly List<Cell> reserved = new List<Cell>();

    /// <summary>
    /// Cell types the character may not path through.
    /// </summary>
    public Cell.Type forbiddenTags = Cell.Type.Door;

    private AnimationParameters turnAnimParameter = AnimationParameters.TurnBool;
    private Character character;
    private AStarPathfinder pathfinderRoom;
    private AStarPathfinder pathfinder;
    private Animator animator;
    /// <summary>
    /// World-space waypoints; null means not moving. cellPath holds the cell for each waypoint at
    /// the same index, so when SetPath prepends the current position its first cell appears twice.
    /// </summary>
    private List<Vector3> path;
    private List<Cell> cellPath;
    private Cell prevCell;
    private Cell currCell;
    private Cell nextCell;
    /// <summary>
    /// traversed is the distance covered since SetPath and grows every Update; traversedPath is the
    /// summed length of fully passed segments, so their difference is the progress inside the
    /// current segment.
    /// </summary>
    private float traversedPath;
    private float traversed;
    /// <summary>
    /// Index of the waypoint that starts the segment currently being walked, shared by path and
    /// cellPath.
    /// </summary>
    private int currentWayPoint;
    public bool ignoreOrientation;
    public bool allowNonWalkable;
    /// <summary>
    /// Destination that EnterCell keeps re-planning toward; null makes the next entered cell the
    /// last one.
    /// </summary>
    private Cell targetCell;
    public bool animatedTurn;
    private bool isTurning;
    /// <summary>
    /// Turn state lives in fields so that a TurnNew call made during a running turn can retarget
    /// the loop already in progress.
    /// </summary>
    private Quaternion targetRotationFrom;
    private Quaternion targetRotationTo;
    private float targetRotationLerp;
    private float targetRotationAngle;

    private void Awake()
    {
        character = GetComponent<Character>();
        animator = GetComponent<Animator>();
        pathfinderRoom = new AStarPathfinder(pf => new MapRoomSearchNode(pf), 256);
        pathfinderRoom.hintMaxSearchDistance = int.MaxValue;
        if (character.side == Character.Side.Heroes)
        {
            pathfinder = new AStarPathfinder(null, 2048);
        }
        else
        {
            pathfinder = new AStarPathfinder(null, 256);
        }

        pathfinder.hintAllowDiagonals = true;
        pathfinder.hintMaxSearchDistance = 25f;
        // allowNonWalkable is read only here, so changing it after Awake does not change which
        // tags the pathfinder accepts; either way the forbiddenTags bits are removed.
        if (allowNonWalkable)
        {
            pathfinder.hintAllowedTags = ~(int) forbiddenTags;
        }
        else
        {
            pathfinder.hintAllowedTags = -10498 & ~(int) forbiddenTags;
        }

        // A node is valid only if its cell exists, its room is explored, it is free or reserved by
        // this object, and its type matches the allowed tags (zero tags accepts any type). GetCell
        // takes the row first, so the y of a NodePosition is the row and x is the column.
        pathfinder.ValidPredicate = (_pathfinder, _position) =>
        {
            var cell = Dungeon.active.grid.GetCell(_position.y, _position.x);
            if (cell != null && cell.room.explored && (cell.Reserver == null || cell.Reserver == gameObject))
            {
                return _pathfinder.hintAllowedTags == 0 || cell.EqualsAnyType((Cell.Type) _pathfinder.hintAllowedTags);
            }

            return false;
        };
    }

    /// <summary>
    /// MonoBehaviour method called when component is enabled.
    /// </summary>
    private void OnEnable()
    {
        // Entering the starting cell reserves it; targetCell is null at this point, so EnterCell
        // also stops, and that OnStop fires before the listeners below are subscribed.
        EnterCell(Dungeon.active.grid.WorldToCell(transform.position));
        OnStop += OnStopListener;
        OnStartMove += OnStartMoveListener;
    }

    /// <summary>
    /// MonoBehaviour method called when component is disabled.
    /// </summary>
    private void OnDisable()
    {
        OnStartMove -= OnStartMoveListener;
        OnStop -= OnStopListener;
        // Snaps the character to a cell centre: the current cell if known, else the cell at the
        // current waypoint, else the grid cell under the transform.
        if (currCell != null)
        {
            transform.position = currCell.ToWorld();
        }
        else if (cellPath != null && cellPath[currentWayPoint] != null)
        {
            transform.position = cellPath[currentWayPoint].ToWorld();
        }
        else
        {
            transform.position = Dungeon.active.grid.WorldToCell(transform.position).ToWorld();
        }

        if (animator != null && gameObject.activeInHierarchy)
        {
            animator.Set(AnimationParameters.WalkBool, false);
        }
        
        // Releases every reservation held, leaves the current cell and drops all path state, so
        // IsMoving reads false afterwards.
        foreach (var cell in reserved)
        {
            cell.Free(gameObject);
        }

        reserved.Clear();
        currCell?.Leave();
        prevCell = currCell = nextCell = null;
        targetCell = null;
        path?.Clear();
        path = null;
        cellPath?.Clear();
        cellPath = null;
        // Puts the local height back to zero in case a height curve left the character raised.
        transform.localPosition = new Vector3(transform.localPosition.x, 0, transform.localPosition.z);
    }

    private void Update()
    {
        // Path progress is frozen while an animated turn plays; traversed does not grow either.
        if (animatedTurn && isTurning)
        {
            return;
        }
        // Remembers the starting waypoint so that the loop below can enter each cell passed this
        // frame, in order.
        var wayPointIndex = currentWayPoint;
        // Consumes whole segments until traversed falls inside one. Example with unit-length
        // segments, traversed 2.5 and waypoint 0: segments 0 and 1 are passed (traversedPath
        // becomes 2), and the position lands halfway between points 2 and 3.
        while (path != null && currentWayPoint < path.Count - 1)
        {
            var point = path[currentWayPoint];
            var next = path[currentWayPoint + 1];
            var length = Vector3.Distance(point, next);
            if (traversed < traversedPath + length)
            {
                var percentage = (traversed - traversedPath) / length;
                transform.position = point + percentage * (next - point);
                break;
            }

            ++currentWayPoint;
            // On reaching the last point the transform snaps to it and the loop ends without
            // adding the final length.
            if (currentWayPoint >= path.Count - 1)
            {
                currentWayPoint = path.Count - 1;
                transform.position = path[currentWayPoint];
                break;
            }
            traversedPath += length;
        }

        for (var i = wayPointIndex + 1; i <= currentWayPoint; ++i)
        {
            EnterCell(cellPath[i]);
        }

        // Distance is added after positioning, so each frame places the character using the
        // distance accumulated up to the previous frame.
        if (path != null)
        {
            var speed = character.GetSpeed();
            traversed += Time.deltaTime * speed;
        }
    }

    private void EnterCell(Cell cell)
    {
        prevCell = currCell;
        currCell = cell;
        // Frees every reserved cell except the one just entered.
        foreach (var reservedCell in reserved)
        {
            if (reservedCell != currCell)
            {
                reservedCell.Free(gameObject);
            }
        }
        // Only a real change of cell reserves the new cell and calls Leave on the old one.
        if (currCell != prevCell)
        {
            Reserve(currCell);
            prevCell?.Leave();
        }

        // Keeps in the list only cells that still have a reserver.
        reserved.RemoveAll(r => r.Reserver == null);
        // Enter and OnCellEntered run only on a real change of cell, so re-entering the same cell
        // raises no event.
        if (currCell != prevCell)
        {
            currCell.Enter();
            MovementArgs args = new MovementArgs();
            OnCellEntered?.Invoke(currCell, args);
            if (args.StopRequested)
            {
                targetCell = null;
                ImmediateStop();
                return;
            }
        }
        // With a remaining target, the path is recomputed from the current position at every cell
        // entered, which lets the route react to cells reserved since the last plan.
        if (currCell == targetCell || targetCell == null)
        {
            targetCell = null;
            ImmediateStop();
        }
        else if(targetCell != null)
        {
            InnerMoveToCell(targetCell);
            PrepareNextCell();
        }
    }

    private void PrepareNextCell()
    {
        if (cellPath == null)
        {
            nextCell = null;
            return;
        }

        // The next waypoint must be free for this object and walkable; otherwise movement stops
        // and the destination is dropped.
        if (currentWayPoint + 1 < cellPath.Count)
        {
            var next = cellPath[currentWayPoint + 1];
            if ((next.Reserver != null && next.Reserver != gameObject) || !next.Walkable)
            {
                nextCell = null;
                ImmediateStop();
                targetCell = null;
            }
            else
            {
                // After this step the character holds the reservation on the cell it is about to
                // enter and releases every other one.
                nextCell = next;
                Reserve(nextCell);
                foreach (var reservedCell in reserved)
                {
                    if (reservedCell != nextCell)
                    {
                        reservedCell.Free(gameObject);
                    }
                }
                reserved.RemoveAll(r => r.Reserver == null);
                if (!ignoreOrientation)
                {
                    OrientForPath();
                }   
            }
        }
        else
        {
            // No waypoint left: the path is finished.
            nextCell = null;
            ImmediateStop();
        }
    }

    /// <summary>
    /// Every reserved cell is recorded so that EnterCell, PrepareNextCell and OnDisable can release
    /// it; a null cell is ignored.
    /// </summary>
    private void Reserve(Cell cell)
    {
        if (cell != null)
        {
            cell.Reserve(gameObject, 1);
            reserved.Add(cell);
        }
    }

    private void OrientForPath()
    {
        if (nextCell != null)
        {
            Orient(nextCell.ToWorld());
        }
    }

    /// <summary>
    /// The direction is flattened to the horizontal plane; a target at the character's own position
    /// starts no turn.
    /// </summary>
    public void Orient(Vector3 target)
    {
        var tr = transform;
        var dir = target - tr.position;
        dir.y = 0;
        var magnitude = dir.magnitude;
        if (magnitude < float.Epsilon)
        {
            return;
        }

        dir *= 1 / magnitude;
        StartCoroutine(TurnNew(Quaternion.LookRotation(dir), turnSpeed));
    }
    
    /// <summary>
    /// Same as Orient, but returns the turn so that a caller can yield until it completes.
    /// </summary>
    public IEnumerator OrientCoroutine(Vector3 target)
    {
        var tr = transform;
        var dir = target - tr.position;
        dir.y = 0;
        var magnitude = dir.magnitude;
        if (magnitude < float.Epsilon)
        {
            yield break;
        }
        dir *= 1 / magnitude;
        yield return StartCoroutine(TurnNew(Quaternion.LookRotation(dir), turnSpeed));
    }

    /// <summary>
    /// Refuses a reserved target unless ignoreReserved is set; otherwise it behaves as Teleport
    /// with the given curves.
    /// </summary>
    public bool Charge(Cell targetCell, float preDelay, float duration, bool ignoreReserved,
        AnimationCurve positionCurve, AnimationCurve heightCurve, bool orientAfter = false)
    {
        if (!ignoreReserved && targetCell.IsReserved)
        {
            return false;
        }
        Teleport(targetCell, preDelay, duration, positionCurve, heightCurve);
        return true;
    }
    
    /// <summary>
    /// Same reservation check as Charge, but faces targetPos once the move has finished. Unlike
    /// Teleport, it does not stop the current path first.
    /// </summary>
    public bool ChargeAndFaceTarget(Cell targetCell, float preDelay, float duration, bool ignoreReserved,
    AnimationCurve positionCurve, AnimationCurve heightCurve, Vector3 targetPos)
    {
        if (!ignoreReserved && targetCell.IsReserved)
        {
            return false;
        }
        StartCoroutine(ChargetAndFaceTarget(targetCell, preDelay, duration, positionCurve, heightCurve, targetPos));
        
        return true;
    }

    private IEnumerator ChargetAndFaceTarget(Cell targetCell, float preDelay, float duration, AnimationCurve positionCurve, AnimationCurve heightCurve, Vector3 targetPos)
    {
        yield return StartCoroutine(MoveToCell(targetCell, positionCurve, heightCurve, duration, preDelay));
        Orient(targetPos);
    }

    public void TranslateForward(float distance, float duration, AnimationCurve positionCurve, AnimationCurve heightCurve = null)
    {
        StartCoroutine(Utils.TranslateGameObjectForward(gameObject, distance, duration, positionCurve, heightCurve));
    }

    public void Teleport(Cell targetCell, float preDelay, float duration)
    {
        var positionCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        // A single key at zero gives a flat height curve, so the move stays on the ground, and the
        // position curve is linear.
        var heightCurve = new AnimationCurve(new []{new Keyframe(0f, 0f)});
        Teleport(targetCell, preDelay, duration, positionCurve, heightCurve);
    }

    public void Teleport(Cell targetCell, float preDelay, float duration, AnimationCurve positionCurve, AnimationCurve heightCurve)
    {
        // The path is dropped first so that Update does not fight the curve move; targetCell is
        // not cleared.
        ImmediateStop();
        StartCoroutine(MoveToCell(targetCell, positionCurve, heightCurve, duration, preDelay, stop:false));
    }

    /// <summary>
    /// Reserves the target only if no one holds it, waits preDelay, translates along the curves and
    /// then enters the cell. Because an earlier stop leaves targetCell set, that final EnterCell
    /// can resume pathing toward a previous destination.
    /// </summary>
    public IEnumerator MoveToCell(Cell targetCell, AnimationCurve positionCurve, AnimationCurve heightCurve = null, float duration = 0f, float preDelay = 0.0f, bool stop = false)
    {
        if (stop)
        {
            ImmediateStop();
        }

        if (!targetCell.IsReserved)
        {
            Reserve(targetCell);
        }

        if (preDelay > 0f)
        {
            yield return new WaitForSeconds(preDelay);
        }
        yield return StartCoroutine(Utils.TranslateGameObject(gameObject, gameObject.transform.position, targetCell.ToWorld(), heightCurve, positionCurve, duration));
        EnterCell(targetCell);
    }

    /// <summary>
    /// Rotates the character towards the given rotation. 
    /// </summary>
    public IEnumerator TurnNew(Quaternion to, float speed)
    {
        var tr = transform;
        targetRotationLerp = 0f;
        targetRotationFrom = tr.rotation;
        targetRotationTo = to;
        targetRotationAngle = Quaternion.Angle(targetRotationFrom, targetRotationTo);
        // The target is updated before this check, so a second call during a turn retargets the
        // running loop from the current rotation and returns at once.
        if (isTurning)
        {
            yield break;
        }
        isTurning = true;

        if (animator != null && animatedTurn)
        {
            animator.Set(turnAnimParameter);
        }
        while(isTurning)
        {
            if (targetRotationAngle < float.Epsilon)
            {
                break;
            }

            // speed is in degrees per second: the fraction is accumulated degrees over the total
            // angle. For example, 90 degrees at 180 takes 0.5 seconds. A zero angle ends the turn
            // immediately.
            targetRotationLerp += Time.deltaTime * speed;
            var value = Mathf.Clamp01(targetRotationLerp / targetRotationAngle);
            tr.rotation = Quaternion.Slerp(targetRotationFrom, targetRotationTo, value);
            if (value >= 1.0f)
            {
                break;
            }
            yield return null;
        }
        isTurning = false;
        if (animator != null && animatedTurn)
        {
            animator.Set(turnAnimParameter, false);
        }
        // The facing is derived from the final yaw, so currentDirection reflects where the turn
        // actually ended.
        currentDirection = Utils.GetDirection(tr.rotation.eulerAngles.y);
    }

    /// <summary>
    /// Stops the movement.
    /// </summary>
    public void Stop()
    {
        targetCell = null;
    }

    /// <summary>
    /// Instantly stops the movement.
    /// </summary>
    private void ImmediateStop()
    {
        OnStop?.Invoke();
        path = null;
        cellPath = null;
    }

    /// <summary>
    /// Returns false if the component is disabled, movement is not allowed, the cell is null, or no
    /// path remains after planning; PrepareNextCell can also cancel a path whose next cell is
    /// blocked. Asking for the cell the character stands on while idle yields false.
    /// </summary>
    public bool MoveToCell(Cell cell)
    {
        if (enabled == false || cell == null || canMove == false)
        {
            return false;
        }

        var pathWasNull = path == null;
        InnerMoveToCell(cell);
        PrepareNextCell();
        if (path == null)
        {
            return false;
        }

        // OnStartMove fires only on the change from standing to moving, not when an existing path
        // is replaced.
        if (pathWasNull && OnStartMove != null)
        {
            OnStartMove();
        }
        return true;
    }

    /// <summary>
    /// Computes path to target cell and moves on it if possible
    /// </summary>
    private void InnerMoveToCell(Cell cell)
    {
        if (enabled == false || cell == null || canMove == false)
        {
            return;
        }

        // An unusable target (for example, one reserved by another character) is replaced by its
        // valid neighbours, tried nearest first by squared distance until one gives a path. The
        // search ends early if the character already stands on the next candidate.
        if (!pathfinder.ValidNode(new NodePosition(cell.Col, cell.Row)))
        {
            var cellList = cell.GetNeighbors()
                .Where(c => pathfinder.ValidNode(new NodePosition(c.Col, c.Row)));
            var pos = transform.position;
            if (cellList.IsNullOrEmpty())
            {
                return;
            }

            cellList = cellList.OrderBy(c => (pos - c.ToWorld()).sqrMagnitude);
            var curCell = Dungeon.active.grid.WorldToCell(transform.position);
            foreach (var target in cellList)
            {
                if (curCell == target)
                {
                    break;
                }

                // targetCell is set before pathfinding, so it stays set even when A* finds no
                // route.
                targetCell = target;
                if (AStar.Pathfind(new NodePosition(curCell.Col, curCell.Row), new NodePosition(target.Col, target.Row), pathfinder, out var positions))
                {
                    SetPath(positions);
                    break;
                }
            }
        }
        else
        {
            var curCell = Dungeon.active.grid.WorldToCell(transform.position);
            // Already on the cell: no path is planned and targetCell is left unchanged.
            if (curCell != cell)
            {
                targetCell = cell;
                if (AStar.Pathfind(new NodePosition(curCell.Col, curCell.Row), new NodePosition(cell.Col, cell.Row), pathfinder, out var positions))
                {
                    SetPath(positions);
                }
            }
        }
    }

    private void OnStopListener()
    {
        if (animator != null && !character.Is(Character.State.Dead))
        {
            animator.Set(AnimationParameters.WalkBool, false);
            animator.Set(AnimationParameters.IdleBool);
        }
    }

    private void OnStartMoveListener()
    {
        // The walk animation starts only if a next cell was actually reserved.
        if (nextCell != null && animator != null && !character.Is(Character.State.Dead))
        {
            animator.Set(AnimationParameters.IdleBool, false);
            animator.Set(AnimationParameters.WalkBool);
        }
    }

    /// <summary>
    /// Sets up path to given cell and starts moving on it.
    /// </summary>
    public void SetPath(List<NodePosition> positions)
    {
        // A path of fewer than two nodes is ignored and any existing path is kept.
        if (positions.Count < 2)
        {
            Debug.LogWarning("Got degenerate path");
            return ;
        }

        if (path == null)
        {
            path = new List<Vector3>(positions.Count);
        }
        path.Clear();
        path.Capacity = positions.Count;
        if (cellPath == null)
        {
            cellPath = new List<Cell>(positions.Count);
        }
        cellPath.Clear();
        cellPath.Capacity = positions.Count;
        // Progress restarts from the first waypoint of the new path.
        traversed = 0;
        traversedPath = 0;
        currentWayPoint = 0;

        for (var i = 0; i < positions.Count; ++i)
        {
            var cell = Dungeon.active.grid.GetCell(positions[i].y, positions[i].x);
            path.Add(cell.ToWorld());
            cellPath.Add(cell);
        }

        // Compares the character's flattened position with the first node as a start for the first
        // segment. With nodes at x=0 and x=1 and the character at x=0.3, 0.49 < 1, so the first
        // point becomes the current position; at x=-0.2, 1.44 > 1, so the current position is
        // prepended as an extra waypoint.
        var currentPosition = transform.position;
        currentPosition.y = 0;
        var fromCurrent = Vector3.SqrMagnitude(path[1] - currentPosition);
        var fromStart = Vector3.SqrMagnitude(path[1] - path[0]);
        if (fromCurrent - fromStart > Mathf.Epsilon)
        {
            path.Insert(0, currentPosition);
            cellPath.Insert(0, cellPath[0]);
        }
        else if (fromCurrent < fromStart)
        {
            path[0] = transform.position;
            var cell = Dungeon.active.grid.WorldToCell(path[0]);
            if (currCell != cell)
            {
                EnterCell(cell);
            }
        }

        // Cancels every coroutine on this component, including running turns and curve moves, and
        // clears isTurning so that Update is not left paused.
        StopAllCoroutines();
        isTurning = false;
    }
}
