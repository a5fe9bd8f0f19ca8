using UnityEngine;

/// <summary>
/// Drives the child "track" transform of an enemy through one EState at a time. Points stored for a
/// move are kept without the camera rotation and rotated back every frame, so a move in progress
/// follows the camera if it turns.
/// </summary>
public class MovementBehaviour : MonoBehaviour
{
	// Враг, которым управляет модуль.
	private BaseEnemy refEnemy;

	// Transform за который мы отвечаем.
	private Transform myTransform ;
	private Animation trackAnim;
	private AnimationClip walkClip;
	private AnimationClip attackClip;

	/** Имя текущего трека.
	*/
	private string trackName = "batfly1";

	/** Текущая позиция для состояния animated_*
	*/
	public Vector3 spawnPos = Vector3.zero;
	public Quaternion spawnRotate = Quaternion.identity;

	/** Начальная точка старта для состояния animated_targeting
	*/
	private Vector3 startMovePoint = Vector3.zero;
	/// <summary>
	/// Stores the value already passed through CameraRotateAdaptation; readers must multiply by
	/// GetEnemyRotation() again before using it as a world position.
	/// </summary>
	private Vector3 StartMovePoint
	{
		set { startMovePoint = CameraRotateAdaptation(value); }
	}

	/** Для state_targetSyncAni, смещение по времени анимации при старте
	*/
	private float startOffsetTime;

	private Vector3 targetPos = Vector3.zero;
	private Vector3 TargetPos
	{
		set { targetPos = CameraRotateAdaptation(value); }
	}

	/** Локальный поворот на старте состояния targeting.
	*/
	private Quaternion startLocRotate = Quaternion.identity;

	/** Скорость перемещения в состоянии targeting
	*/
	private float moveSpeed;

	/** Расстояние до конечной точки в состоянии targeting
	*/
	private float forTargetDist;

	/** Для перехода к анимации.
	*/
	private float movingTimeMax = 1f;

	/** Таймер от 0 до movingTimeMax для перехода к треку.
	*/
	private float timefollow;

	/** Для трансформации состояния targeting.
	*/
	private float distanceLeft;
	private float distanceMax;

	// Параметры корректировки при ходьбе.
	private AnimationCurve correctionCurve;
	private float correctionAngle;

	/** Позиция, в которой мы находились при остановке проигрывания анимации,
	*   но перед выходом из state_animated_*
	*   Если трек am на паузе, то значение > 0, иначе -1.
	*/
	private float pausedTrackPos = -1;

	/** Состояния модуля, которые он успешно обработает при SetState().
	*/
	public enum EState
	{
		/// <summary>
		/// moving and targetSyncTimeout have no setup in SetState() and move nothing in Moving() or
		/// MovingLate().
		/// </summary>
		standing = 0,
		animated,

		moving,

		/** Ходьба на точку с заданной скоростью.
		*   Параметры - startMovePoint и targetPos.
		*/
		targeting,

		/** Начать анимацию трека одновременно с перемещением на точку.
		*   Параметры - startMovePoint и targetPos.
		*/
		animatedToTarget,

		/**  Перемещение на точку с синхронизацией времени анимации
		*    Параметры - startMovePoint и targetPos.
		*/
		targetSyncAni,

		targetSyncTimeout,

		/** Сменить активный трек, но так, чтобы избежать скачка позиции.
		*   Использует движение во время перехода.
		*/
		blendToTrack,
	}
	public EState eState;

	/** Переводит позицию в систему координат без поворота камеры.
	*/
	private Vector3 CameraRotateAdaptation(Vector3 pos)
	{
		// Moving() and MovingLate() apply the rotation itself, which cancels this inverse, so with
		// an unchanged camera the stored point comes back unchanged.
		if (CameraMoveControl.instance.CamIsRotation)
			return Quaternion.Inverse(CameraMoveControl.instance.GetEnemyRotation()) *
				   pos;
		return pos;
	}

	/** Состояние проигрывания трека
	*/
	public bool IsPlayingMove
	{
		get
		{
			return trackAnim != null && trackAnim.isPlaying;
		}
	}

	/** Текущая фаза перемещения врага (следования по треку ли на игрока)
	*/
	public float MovingProgress
	{
		get
		{
			float retVal = 0f;
			switch (eState)
			{
				case EState.standing:
					retVal = 1f;
					break;
				case EState.animated:
				case EState.animatedToTarget:
					retVal = trackAnim[trackName].normalizedTime;
					break;
				case EState.blendToTrack:
					retVal = Mathf.Clamp01(1.0f - timefollow / movingTimeMax);
					break;
				case EState.targeting:
					// Example: distanceMax 10 and distanceLeft 4 give 0.6. SetState keeps
					// distanceMax above zero, so this never divides by zero.
					retVal = Mathf.Clamp01(1.0f - distanceLeft / distanceMax);
					break;
				case EState.targetSyncAni:
					retVal = refEnemy.ani.GetCurTimeNormalized();
					break;
			}
			return retVal;
		}
	}

	public static MovementBehaviour CreateForEnemy(BaseEnemy enemy)
	{
		// Создать "трек" свой для врага.
		GameObject go = new GameObject("track");
		if (go == null)
			return null;

		go.transform.parent = enemy.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;

		MovementBehaviour mom = go.AddComponent<MovementBehaviour>();
		if (mom == null)
			return null;
		mom.refEnemy = enemy;
		mom.myTransform = go.transform;

		mom.trackAnim = null;
		AnimationClip clip = TrackService.instance.GetClipByName(enemy.spawnId);
		if (clip != null) {
			mom.trackAnim = go.AddComponent<Animation>();
			if (mom.trackAnim != null) {
				mom.walkClip = clip;
				mom.attackClip = TrackService.instance.GetAttackClip(clip);

				VerCon.SetAnimationAlwaysPlaying(mom.trackAnim);

				// Трек всегда в анимированном состоянии.
				mom.trackAnim.playAutomatically = false;
				// Loads the walk clip and sets trackName to its name, replacing the default. Stop
				// afterwards keeps it from running until a track state is entered.
				mom.SetTrackClip(EClipType.walk);
				mom.trackAnim.Stop();
			}	// if
		}	// if

		mom.eState = EState.standing;
		mom.moveSpeed = 0f;
		mom.forTargetDist = 0f;
		mom.pausedTrackPos = -1f;
		mom.correctionCurve = null;

		return mom;
	}	// CreateForEnemy()

	public void Moving()
	{
		switch (eState)
		{
			case EState.standing:
				break;

			case EState.animated:
			case EState.animatedToTarget:
			case EState.blendToTrack:
				// В паузе состояние не трогаем.
				if (pausedTrackPos < 0.0f && !trackAnim.isPlaying)
				{
					SetState(EState.standing);
				}
				break;

			case EState.moving:
				break;

			case EState.targeting:
				{
					Vector3 start = startMovePoint, end = targetPos;
					if (CameraMoveControl.instance.CamIsRotation)
					{
						Quaternion cr = CameraMoveControl.instance.GetEnemyRotation();
						end = cr * targetPos;
						start = cr * startMovePoint;
					}

					// With moveSpeed 0 distanceLeft never shrinks and the state never ends.
					// moveSpeed starts at 0 in CreateForEnemy and keeps its old value when
					// StartTargeting gets a negative speed.
					distanceLeft -= moveSpeed * Time.deltaTime;

					if (distanceLeft <= forTargetDist)
					{
						// Оказались на заданном расстоянии от (рядом с) игроком.
						if (correctionCurve != null)
						{
							// Undoes the turn the curve added, so the enemy ends with the rotation
							// it had at the start.
							myTransform.localRotation = startLocRotate;
						}	// if

						// Places the transform forTargetDist short of the target, on the line back
						// to the start. Example: distanceMax 10 and forTargetDist 2 give t 0.2,
						// two units from end. Lerp clamps t, so a stop distance beyond distanceMax
						// leaves it at start.
						myTransform.position = Vector3.Lerp(end, start, forTargetDist / distanceMax);
						SetState(EState.standing);
					}
					else
					{
						float value = MovingProgress;

						if (correctionCurve != null)
						{
							float angle = correctionCurve.Evaluate(value);
							Quaternion qt = Quaternion.AngleAxis(angle,
																 Vector3.up);
							// Swings the start point around the end by the curve angle, in
							// degrees, about the up axis. The path bends, but at value 1 the Lerp
							// still lands on end.
							start = end + qt * (start - end);

							// The extra turn grows linearly with progress: correctionAngle 30 adds
							// 15 degrees at value 0.5 and the full 30 at the end.
							if (correctionAngle != 0.0f)
								qt = Quaternion.AngleAxis(angle + correctionAngle * value,
														  Vector3.up);
							myTransform.localRotation = startLocRotate * qt;
						}	// if

						myTransform.position = Vector3.Lerp(start,
															end,
															value);
					}	// if
				}
				break;

			case EState.targetSyncAni:
				{
					// Progress is measured in the units GetCurTimeNormalized() returns, shifted by
					// startOffsetTime. Example: offset 0.1, movingTimeMax 0.5 and a reading of
					// 0.35 give t 0.5, halfway to the target.
					float t = refEnemy.ani.GetCurTimeNormalized() - startOffsetTime;
					if (t >= movingTimeMax)
						t = 1f;
					else
						t = Mathf.Clamp01(t / movingTimeMax);

					if (CameraMoveControl.instance.CamIsRotation)
					{
						Quaternion cr = CameraMoveControl.instance.GetEnemyRotation();
						myTransform.position = Vector3.Lerp(cr * startMovePoint,
															cr * targetPos,
															t);
					}
					else
					{
						myTransform.position = Vector3.Lerp(startMovePoint, targetPos, t);
					}	// if

					if (t >= 1f)
						SetState(EState.standing);
				}
				break;

			case EState.targetSyncTimeout:
				break;
		}
	}

	public void MovingLate()
	{
		switch (eState)
		{
			case EState.animatedToTarget:
				if (pausedTrackPos < 0.0f)
				{
					// p is the point on the straight start-to-target line at the track's
					// normalized time. The current position is then pulled toward it by that same
					// fraction, so the pull grows as the track advances.
					float value = trackAnim[trackName].normalizedTime;
					Vector3 target = targetPos, p = startMovePoint;
					if (CameraMoveControl.instance.CamIsRotation)
					{
						Quaternion cr = CameraMoveControl.instance.GetEnemyRotation();
						target = cr * targetPos;
						p = cr * startMovePoint;
					}

					p = Vector3.Lerp(p, target, value);
					Vector3 newPos = Vector3.Lerp(myTransform.position, p, value);
					myTransform.position = newPos;

					// Comparing squared lengths avoids a square root. Closer than 10 units, the
					// transform snaps to the target and the move ends.
					if ((newPos - target).sqrMagnitude < 10.0f * 10.0f)
					{
						myTransform.position = target;
						SetState(EState.standing);
					}	// if
				}
				break;

			case EState.blendToTrack:
				if (pausedTrackPos < 0.0f)
				{
					Quaternion qt;
					timefollow += Time.deltaTime;
					// Example: movingTimeMax 0.5 and 0.25 s since the blend began give 0.5. At 0
					// the transform is held on the start point, and at 1 its current position is
					// kept, which hides the jump of the switch.
					float value = Mathf.Clamp01(timefollow / movingTimeMax);

					if (CameraMoveControl.instance.CamIsRotation)
					{
						qt = CameraMoveControl.instance.GetEnemyRotation();
						myTransform.position = Vector3.Lerp(qt *
																	startMovePoint,
													myTransform.position,
													value);
					}
					else
					{
						myTransform.position = Vector3.Lerp(startMovePoint,
													myTransform.position,
													value);
					}	// if

					if (value >= 1f)
						SetState(EState.animated);
				}
				break;
		}
	}

	/** Текущее состояние модуля
	*/
	public EState State
	{
		get { return eState; }
	}

	/** Положение трансформы который мы ведём
	*/
	public Vector3 CurPos
	{
		get
		{
			return myTransform.position;
		}
	}

	/** Поворот трансформы, которой мы управляем
	*/
	public Quaternion CurRotate
	{
		get
		{
			return myTransform.rotation;
		}
	}

	/** Состояние остановленности модуля
	*/
	public bool IsStoped
	{
		get
		{
			return eState == EState.standing;
		}
	}

	private bool SetState(EState st)
	{
		// Asking for the current state does nothing and still returns true. Calling StartTargeting
		// while already targeting changes targetPos but not startMovePoint or distanceMax.
		if (st != eState)
		{
			// Формальный переход при выходе с текущего состояния.
			ExitState(st);

			// Формальный переход в новое состояние для подготовки.
			switch (st)
			{
				case EState.animated:
					if (trackAnim != null)
					{
						AnimationState ast = trackAnim[trackName];
						if (ast != null && ast.enabled == false)
						{
							trackAnim.Play(trackName);
						}
					}
					break;

				case EState.animatedToTarget:
					StartMovePoint = CurPos;
					if (trackAnim != null && trackAnim[trackName].enabled == false)
					{
						trackAnim.Play(trackName);
					}
					break;

				case EState.blendToTrack:
					timefollow = 0f;
					StartMovePoint = CurPos;
					trackAnim.Play(trackName);
					break;

				case EState.targeting:
					StartMovePoint = CurPos;
					// Both points are in the camera-free frame, and rotation keeps lengths, so
					// this equals the world distance. distanceLeft takes the raw value first: a
					// zero-length move starts at 0 and ends on the next Moving(), while
					// distanceMax becomes 0.1 only to keep the divisions finite.
					distanceMax = (startMovePoint - targetPos).magnitude;
					distanceLeft = distanceMax;
					if (distanceMax <= 0.0f)
						distanceMax = 0.1f;

					if (correctionCurve != null)
					{
						startLocRotate = myTransform.localRotation;
					}	// if
					break;
			}

			eState = st;
		}	// if

		// Успешность перехода определена по внутреннему состоянию.
		return eState == st;
	}

	/// <summary>
	/// Runs before eState changes, so it sees the state being left. Only the track states stop the
	/// track and clear pausedTrackPos; leaving blendToTrack keeps it playing.
	/// </summary>
	private void ExitState(EState toState)
	{
		switch (eState)
		{
			case EState.animated:
			case EState.animatedToTarget:
				if (trackAnim != null)
					trackAnim.Stop();
				pausedTrackPos = -1f;
				break;
		}
	}

	/** Остановить движение
	*/
	public void StopMovement()
	{
		SetState(EState.standing);
	}

	/** Перейти к проигрыванию трека без будущего смещения, если необходимо.
	*/
	public void StartTrack(string name = null)
	{
		if (name != null)
			trackName = name;

		if (trackAnim != null)
			SetState(EState.animated);
		else
			SetState(EState.standing);
	}

	/** Заставить двигаться на игрока. Впредь мы передвигаемся к указанной точке
	    перемещения, и когда достигаем её, то этот режим
		заканчивается автоматически. Скорость - в метрах за секунду.
		distFromTarg - расстояние, на котором требуется остановиться от
		         точки targPos
	*/
	public void StartTargeting(Vector3 targPos, float speed = -1f, float distFromTarg = 0f)
	{
		TargetPos = targPos;
		if (speed >= 0f)
			moveSpeed = speed;

		forTargetDist = distFromTarg;
		SetState(EState.targeting);
	}

	public void StartBlendToTrack(string trackAniName, float blendTime, float trackTime)
	{
		if (trackAniName != null)
			trackName = trackAniName;

		// Если нет возможности задействовать треки для перемещения.
		if (trackAnim == null || trackAnim[trackName] == null)
		{
			SetState(EState.standing);
		}
		else
		{
			// A negative trackTime keeps the track's current time.
			if (trackTime < 0.0f)
				trackTime = trackAnim[trackName].time;

			// A blend time of zero or less becomes 0.1, so timefollow / movingTimeMax never
			// divides by zero.
			movingTimeMax = (blendTime > 0.0f) ? blendTime : 0.1f;

			// Начало перемещения на трек. Проигрывается трек, но перемещается
			// вместе с игроком, пока не дойдет до позиции игрока.
			SetState(EState.blendToTrack);
			// Written after SetState so that the Play inside it runs first, and the track
			// continues from the requested time.
			trackAnim[trackName].time = trackTime;
		}	// if
	}	// StartBlendToTrack().

	public void StartTargetingAnimation(string trackAniName, Vector3 targPos, float speed)
	{
		if (trackAniName != null)
			trackName = trackAniName;

		// Если нет возможности задействовать треки для перемещения.
		if (trackAnim == null || trackAnim[trackName] == null)
		{
			StartTargeting(targPos, speed);
		}
		else
		{
			TargetPos = targPos;

			// Начало перемещения с анимацией трека.
			SetState(EState.animatedToTarget);
		}
	}

	/** Плавно двигаться с анимацией за заданое время
	*/
	public void StartTargetSincAnim(Vector3 targPos,
											  float movingTime)
	{
		StartTargetSincAnim(targPos, movingTime, 0);
	}

	public void StartTargetSincAnim(Vector3 targPos,
									float movingTime, float offsetTime)
	{
		// With movingTime 0 the transform jumps to the target once the shifted time reaches zero.
		movingTimeMax = movingTime;
		startOffsetTime = offsetTime;
		StartMovePoint = CurPos;
		TargetPos = targPos;
		SetState(EState.targetSyncAni);
	}

	/** Возвращает точку на расстоянии {dist} от позиции targPos
	    в направлении к текущей позиции транса, которой управляет модуль
	*/
	public Vector3 GetPointOnDistance(Vector3 targPos, float dist)
	{
		// Example: targPos at the origin, current (10,0,0) and dist 3 give (3,0,0). A dist larger
		// than the gap lands beyond the current position. When both points coincide there is no
		// direction, and targPos is returned.
		Vector3 distToTr = CurPos - targPos;
		if (distToTr.sqrMagnitude > 0f)
			return targPos + distToTr * (dist / distToTr.magnitude);

		return targPos;
	}

	/** Сместить положение трекового транса на {offset} относительно
	    текущего.
	*/
	public void MoveOffset(Vector3 offset)
	{
		myTransform.position = myTransform.position + offset;
	}

	/** Телепортироваться на новую позицию и новый поворот без анимации
	*/
	public void TeleportToPos(Vector3 pos, Quaternion rot)
	{
		myTransform.rotation = rot;
		myTransform.position = pos;
	}

	/**Повернуться лицом к игроку
	*/
	public void TurnToPlayer()
	{
		Vector3 curPos = myTransform.position;
		// The player is taken to be at the origin. Directly above or below it the horizontal
		// direction is zero, which LookRotation cannot use, so nothing turns.
		if (curPos.x == 0f && curPos.z == 0f)
			return;

		// Игрок находится в начале координат.
		Vector3 toTarg = -curPos;
		toTarg.y = 0;
		myTransform.rotation = Quaternion.LookRotation(toTarg, Vector3.up);
		myTransform.position = curPos;
	}

	public void PrepareTrackAnim()
	{
	}

	/** Поменять анимационный клип, который проигрывается треком
	*/
	public void ChangeTrackClip(AnimationClip newClip)
	{
		// Если нет проигрывателя трека, создадим, если есть клип, иначе выйдем.
		if (trackAnim == null)
		{
			if (newClip != null)
			{
				// Added to this component's own object, the "track" created in CreateForEnemy.
				trackAnim = gameObject.AddComponent <Animation>();
				if (trackAnim != null)
				{
					VerCon.SetAnimationAlwaysPlaying(trackAnim);

					// Трек всегда в анимированном состоянии.
					trackAnim.playAutomatically = false;
					trackAnim.Stop();
				}	// if
			}	// if

			if (trackAnim == null)
				return;
		}	// if

		AnimationClip onClip = trackAnim.clip;
		if (onClip == null && newClip == null)
			return;

		// Clips are matched by name only. A different clip object with the same name counts as
		// already set.
		if (onClip != null && newClip != null &&
			string.Compare(onClip.name, newClip.name) == 0)
		{
			return;
		}	// if

		// В пределах класса два разных клипа имеют разные имена.
		// Если один из них == null, значит они разные.
		trackAnim.clip = null;				// Как только меняем анимацию, отключаем эту же анимацию.

		if (onClip != null)
			trackAnim.RemoveClip(onClip);

		// With a null newClip the player is left with no clip while trackName keeps the old name,
		// so trackAnim[trackName] returns null until another clip is set.
		if (newClip == null)
			return;

		trackAnim.AddClip(newClip, newClip.name);
		trackAnim.clip = newClip;
		trackName = (newClip != null) ? newClip.name : string.Empty;
	}	// ChangeTrackClip().

	/** Использовать один из клипов, записанных модулю при создании
	*   в CreateForEnemy()
	*/
	public enum EClipType
	{
		walk,
		attack,
	}
	public void SetTrackClip(EClipType clipType)
	{
		AnimationClip clip = null;
		switch (clipType)
		{
			case EClipType.walk:
				clip = walkClip;
				break;
			case EClipType.attack:
				clip = attackClip;
				break;
		}

		ChangeTrackClip(clip);
	}

	public void SetSpawnPosition()
	{
		refEnemy.GetInitSpawnPosition(ref spawnPos, ref spawnRotate);
		if (CameraMoveControl.instance.CamIsRotation)
		{
			Quaternion rotate = CameraMoveControl.instance.GetEnemyRotation();
			// The parent is the enemy object. The camera rotation turns the spawn point about the
			// world origin and is composed after spawnRotate.
			myTransform.parent.rotation = spawnRotate * rotate;
			myTransform.parent.position = rotate * spawnPos;
		}
		else
		{
			myTransform.parent.rotation = spawnRotate;
			myTransform.parent.position = spawnPos;
		}	// if
	}	// SetSpawnPosition().

	/**    Пересчитает позицию спавна с учётом поворота камеры.
	*/
	public void RotateEnemySpawn(Quaternion rotate)
	{
		// Rebuilds the pose from the stored spawnPos and spawnRotate, so it relies on
		// SetSpawnPosition() having run.
		Quaternion camRotate = CameraMoveControl.instance.GetEnemyRotation();
		myTransform.parent.rotation = spawnRotate * camRotate;
		myTransform.parent.position = camRotate * spawnPos;
	}

	/** Это режим проигрывания трека (с перемещением или без)?
	*/
	public bool IsTrack()
	{
		return eState == EState.animated || eState == EState.animatedToTarget;
	}

	/** Поставить трек на паузу без потери состояния или убрать её.
	    Не гарантирует точности возврата в движении.
	*/
	public void PauseTrack(bool isPause)
	{
		// Only the track states can be paused; in any other state the call does nothing.
		if (!IsTrack())
			return;

		if (isPause)
		{
			if (pausedTrackPos < 0f)
			{
				// Трек переходит на паузу. Сохраним позицию для последующего
				// восстановления позиции при снятии с паузы.
				pausedTrackPos = trackAnim[trackName].time;
				trackAnim.Stop();
			}	// if
		}
		else if (pausedTrackPos >= 0f)
		{
			trackAnim.Play(trackName);
			// The time is set after Play, so playback resumes at the saved time.
			trackAnim[trackName].time = pausedTrackPos;
			pausedTrackPos = -1f;
		}	// if
	}	// PauseTrack().

	/** Время проигрывания трека.
	*/
	public float TrackPosition
	{
		get
		{
			return trackAnim[trackName].time;
		}

		set
		{
			trackAnim[trackName].time = value;
		}
	}

	/** Кривая, которая задаёт поворот тела во время ходьбы.
	*/
	public void SetCorrectionCurve(AnimationCurve curve)
	{
		correctionCurve = curve;
	}

	/** Этот угол в дополнение к ведению врага по кривой поворачивает врага
	*   до конца перемещения на данную величину.
	*/
	public void SetCorrectionAngle(float angle)
	{
		correctionAngle = angle;
	}
}	// class MovementBehaviour.
