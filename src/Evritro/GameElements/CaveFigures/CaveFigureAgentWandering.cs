using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using DG.Tweening;

namespace Evritro.GameElements.CaveFigures {
  [RequireComponent(typeof(NavMeshAgent))]

  public class CaveFigureAgentWandering : MonoBehaviour {
    /// <summary>
    /// Awake reads isOnNavMesh and writes speed and link settings on this agent, so it has to be
    /// assigned before Awake runs.
    /// </summary>
    [SerializeField, Header("Agent Stuff")] private NavMeshAgent _agent = null; //the agent
    [SerializeField] private float _walkSpeed = 0.5f; //how fast we walk
    [SerializeField] private float _runSpeed = 3.5f; //how fast we run
    [SerializeField] private float _runStoppingDistance = 1f; //how close we go to the target before stopping when running
    /// <summary>
    /// This is compared with Random.Range(0f, 1f) using &lt;=, so 0 almost never runs and 1 always
    /// runs.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float _runChance = 0.5f; //how likely we are to run

    [SerializeField, Header("Animator Stuff")] private Animator _animator = null; //animator
    private readonly int _fMovementY = Animator.StringToHash("fMovementY"); //forward/backward direction
    private readonly int _fMovementX = Animator.StringToHash("fMovementX"); //left/right direction (turing around basically)
    private readonly int _bMoving = Animator.StringToHash("bMoving"); //false if we are idling
    /// <summary>
    /// Awake resets this to 1. JumpCoroutine sets it to 1 / jumpTime so the clip stretches to fit
    /// the tween.
    /// </summary>
    private readonly int _fJumpSpeed = Animator.StringToHash("fJumpSpeed"); //we'll stretch the jump animation when traversing strange links
    private readonly int _tJump = Animator.StringToHash("tJump"); //trigger for jump animations

    [SerializeField] private float _wanderRadius = 10f; //how far away from where we are standing to wander
    /// <summary>
    /// x is the minimum and y the maximum of a Random.Range float draw in seconds.
    /// </summary>
    [SerializeField] private Vector2 _idleTimeRange = new Vector2(0.5f, 5f); //how long to idle for either before moving again
    [SerializeField] private float _moveSmoothing = 5f; //how quickly we go from idle->walk (not a neccessary requirement but looks much better)
    [SerializeField] private float _rotationSmoothing = 5f; //how quickly we turn towards the next node
    [SerializeField, Header("Spine Turning (Y)")] private SpineTurn[] _spineTurnParts = null; //array of joint parts that we will rotate on the Y when turning around
    [SerializeField] private float _spineRotationAmount = 20f; //how much we want our spine to rotates

    private bool _running = false; //keeps track of if we are running or not
    private Coroutine _wanderCoroutine = null; //our wander coroutine
    private Coroutine _jumpCoroutine = null; //our jump coroutine
    private Coroutine _tweenToNavMeshCoroutine = null; //our way back onto the nav mesh, run while the component is off
    private Vector3 _randomPosition; //where we are wandering to

    /// <summary>
    /// The NavMeshAgent component can't be on or off the mesh until it is placed, so the
    /// isOnNavMesh check happens before any agent settings are used.
    /// </summary>
    private void Awake() {
      //if we not on the nav mesh, disable the agent
      if (_agent.isOnNavMesh == false) {
        _agent.enabled = false;
      }

      _agent.speed = _walkSpeed; //set the agent speed to be our default walk speed
      _animator.SetFloat(_fJumpSpeed, 1f); //jumps will look normal
      // Off-mesh links are crossed by JumpCoroutine with a tween, so the agent must not cross them
      // on its own.
      _agent.autoTraverseOffMeshLink = false; //we are going to traverse the off mesh links FOR a REEEEEEEEAL jump

      //if our stopping distance is 0, this creature will do destruct themselves.
      if (_agent.stoppingDistance == 0f) {
        // Update starts a new wander once remainingDistance <= stoppingDistance. A zero threshold
        // may never be reached, so the figure would stop wandering.
        _agent.stoppingDistance = 0.1f;
      }
    }

    //Stop the main coroutines
    private void ClearCoroutines() {
      if (_wanderCoroutine != null) {
        StopCoroutine(_wanderCoroutine);
        _wanderCoroutine = null;
      }

      if (_jumpCoroutine != null) {
        StopCoroutine(_jumpCoroutine);
        _jumpCoroutine = null;
      }
    }

    /// <summary>
    /// Off the mesh, the component stays in its current state until the tween reaches the mesh.
    /// TweenToNavMeshCoroutine then turns on both the component and the agent.
    /// </summary>
    public void Activate() {
      //if the agent is on the nav mesh makes sure it is enabled and turns on the component
      if (_agent.isOnNavMesh == true) {
        _agent.enabled = true;
        enabled = true;
      }
      else {
        _agent.enabled = false;
        _tweenToNavMeshCoroutine = StartCoroutine(TweenToNavMeshCoroutine());
      }
    }

    public void Deactivate() {
      enabled = false;
      //the component may already be off, so OnDisable can't be relied on to stop this one
      if (_tweenToNavMeshCoroutine != null) {
        StopCoroutine(_tweenToNavMeshCoroutine);
        _tweenToNavMeshCoroutine = null;
      }
    }

    /// <summary>
    /// Stopping the coroutines here leaves a jump unfinished, and the agent stays disabled until
    /// Activate or the tween turns it back on.
    /// </summary>
    private void OnDisable() {
      _agent.enabled = false;
      ClearCoroutines();
    }

    //if we are initiated outside of the nav mesh, find the nearest position, and activate when we get there.
    IEnumerator TweenToNavMeshCoroutine() {
      // If no mesh point is found within 10 units, this returns the world origin, and the figure
      // walks there.
      Vector3 target = GetNearestNavPosition(transform.position);
      _animator.SetBool(_bMoving, true);
      DOVirtual.Float(0f, 0.5f, 0.25f, x => _animator.SetFloat(_fMovementY, x, 1f, Time.deltaTime * _moveSmoothing));
      transform.DOLookAt(target, _agent.angularSpeed, AxisConstraint.Y).SetSpeedBased(true);
      // Speed-based, so _walkSpeed is units per second. A 2 unit gap at 0.5 takes 4 seconds.
      yield return transform.DOMove(target, _walkSpeed).SetEase(Ease.InOutSine).SetSpeedBased(true).WaitForCompletion();

      enabled = true;
      _agent.enabled = true;
    }


    // Update is called once per frame
    private void Update() {
      if (_agent.enabled == true) {
        // While jumping, the agent is turned off and on by JumpCoroutine, so Update leaves it
        // alone.
        if (_jumpCoroutine != null) {
          return;
        }

        //if we are at a link start jumping sequence
        if (_agent.isOnOffMeshLink == true && _jumpCoroutine == null) {
          _jumpCoroutine = StartCoroutine(JumpCoroutine());
          return;
        }

        //if we are close enough to our destination, start the wandering process
        if (_agent.remainingDistance <= _agent.stoppingDistance && _wanderCoroutine == null) {
          _wanderCoroutine = StartCoroutine(WanderCoroutine());
        }

        //if we are running, and we get close enough, slow down to walk speed
        if (_running == true && _agent.remainingDistance <= _runStoppingDistance) {
          SetMaxSpeed(false);
          _running = false;
        }

        //control that blend tree, retrieve the local velocity from our agent, and normalize it
        Vector3 localV = _agent.transform.InverseTransformDirection(_agent.velocity).normalized;
        //forwards&backwards
        float moveY = Mathf.Clamp(Mathf.Abs(localV.z), 0f, _running == true ? 1f : 0.5f); //make sure that sucker is no more than 1, and no less than 0, and if we are running just use 1 (no backpeddling)
        _animator.SetFloat(_fMovementY, moveY, 1f, Time.deltaTime * _moveSmoothing); //set the animation

        //left&right (looking/turining)
        _animator.SetFloat(_fMovementX, localV.x, 1f, Time.deltaTime * _rotationSmoothing);

        // are we moving?
        bool movingCheck = Mathf.Abs(moveY) > 0.1f || Mathf.Abs(localV.x) > 0.1f;
        _animator.SetBool(_bMoving, movingCheck);

        return;
      }

      //if we are not on the agent, and our wander coroutine is still going, stop it because we are jumping.
      if (_wanderCoroutine != null) {
        StopCoroutine(_wanderCoroutine);
        _wanderCoroutine = null;
      }
    }

    //Sets the maximum speed to either our walking speed, or our running speed.
    private void SetMaxSpeed(bool running) {
      _agent.speed = running == true ? _runSpeed : _walkSpeed;
    }

    //Chillin in the coroutine.
    IEnumerator WanderCoroutine() {
      // Random.Range with floats includes both ends, for example 0.5 to 5 seconds.
      yield return new WaitForSeconds(Random.Range(_idleTimeRange.x, _idleTimeRange.y));

      //get a random position on the navmesh to go to
      _randomPosition = GetRandomNavPosition();

      //start going
      _agent.SetDestination(_randomPosition);
      // This short wait gives the path time to compute before remainingDistance is polled.
      yield return new WaitForSeconds(0.5f);

      // A run drops back to walk speed in Update once within _runStoppingDistance.
      _running = Random.Range(0f, 1f) <= _runChance; //are we running or not?
      SetMaxSpeed(_running); //set the max speed based on what we got above with our random

      //yield until we have arrived
      while (_agent.remainingDistance >= _agent.stoppingDistance) { //the nav thing
        yield return new WaitForEndOfFrame();
      }

      _wanderCoroutine = null; //we are ok to get another position;
    }

    //if we are outside of the navmesh, and we need to snap back on
    private Vector3 GetNearestNavPosition(Vector3 pos) {
      NavMeshHit hit;
      bool check = NavMesh.SamplePosition(pos, out hit, 10f, -1);
      if (check == true) {
        return hit.position;
      } else {
        return Vector3.zero;
      }
    }

    //Get a random nav position
    private Vector3 GetRandomNavPosition() {
      // This picks a random point in a square of side 2 × _wanderRadius around the figure,
      // flattened to its own height.
      Vector3 r = transform.position + new Vector3(Random.Range(-_wanderRadius, _wanderRadius), 0f, Random.Range(-_wanderRadius, _wanderRadius));
      NavMeshHit hit;
      // If sampling fails, the raw off-mesh point is returned, and SetDestination may not reach
      // it.
      bool check = NavMesh.SamplePosition(r, out hit, 10f, -1);
      if (check == true) {
        r = hit.position;
      }
      return r;
    }

    private void OnDrawGizmos() {
      if (_wanderCoroutine == null) {
        return;
      }

      Gizmos.DrawWireSphere(_randomPosition, 0.1f);
      Gizmos.DrawLine(transform.position, _randomPosition);
    }

    /// <summary>
    /// This runs after the Animator, so the added Y turn layers on top of the pose for this frame.
    /// </summary>
    void LateUpdate() {
      //do we want to move?
      if (_spineTurnParts.Length <= 0) {
        return;
      }

      //How much we're rotate forwards/backwards
      float f = _animator.GetFloat(_fMovementX);

      //for every joint give the amount we wanted
      for (int i = 0; i < _spineTurnParts.Length; i++) {
        // With amount 20 and fMovementX 0.5, each joint turns 10 × its modifier degrees.
        _spineTurnParts[i].Turn(_spineRotationAmount * f);
      }
    }

    IEnumerator JumpCoroutine() {
      //if we are still wanderering stop it
      if (_wanderCoroutine != null) {
        // The handle is left set here, and Update clears it while the agent is disabled.
        StopCoroutine(_wanderCoroutine);
      }

      //our current link data
      OffMeshLinkData linkData = _agent.currentOffMeshLinkData;
      //start and end, but with the navmesh
      Vector3 startPos = GetNearestNavPosition(linkData.endPos) + Vector3.up * _agent.baseOffset;
      // The wander target is saved now, because the destination is lost while the agent is
      // disabled.
      Vector3 finalPos = _agent.destination;

      //disable the agent since we need to manually move it
      _agent.enabled = false;

      //tween our rotation towards the link data, yes i know its called end, but that's how the data is setup, that you're transversing to the end from start
      yield return new WaitForEndOfFrame();
      // With the agent off, Update no longer drives these blend values, so they are eased toward
      // zero once here.
      _animator.SetFloat(_fMovementY, 0f, 1f, Time.deltaTime * _moveSmoothing);
      _animator.SetFloat(_fMovementX, 0f, 1f, Time.deltaTime * _rotationSmoothing);
      yield return transform.DOLookAt(startPos, _agent.angularSpeed, AxisConstraint.Y).SetSpeedBased(true).SetEase(Ease.InOutSine).WaitForCompletion();

      //set the animator to be stand up
      _animator.SetBool(_bMoving, false);

      //how long to jump, based on distance
      float jumpTime = Mathf.Clamp(Vector3.Distance(linkData.endPos, transform.position) / 2f, 0.25f, 1);
        
      //set the animator jump speed based on the time it will take us to jump
      _animator.SetFloat(_fJumpSpeed, 1f / jumpTime); 
      //trigger the jump animation
      _animator.SetTrigger(_tJump);
      //jumpuma jumpuma everywhere
      yield return transform.DOJump(startPos, 0.25f, 1, jumpTime).SetEase(Ease.OutSine).WaitForCompletion(); 

      //clear the coroutine
      _jumpCoroutine = null;

      //turn the agent back on, and move it on
      _agent.enabled = true;
      // The agent is given a frame to snap onto the mesh before a destination is set.
      yield return new WaitForEndOfFrame(); //gotta make SURE its on the navmesh, if you cant manually go to the navmesh poss, this a GOOD way to be sure
      _agent.SetDestination(finalPos);

      yield return null;
    }

    [System.Serializable]
    public class SpineTurn {
      [SerializeField] private Transform _joint = null; //our transform joint
      /// <summary>
      /// This is the share of the spine turn applied to this joint, from 0 to 1.
      /// </summary>
      [SerializeField, Range(0f, 1f)] private float _modifier = 0; //how we we turn?

      public void Turn(float amount) {
        Vector3 eAngles = _joint.localEulerAngles;
        eAngles.y += amount * _modifier;
        _joint.localEulerAngles = eAngles;
      }
    }
  }
}
