using UnityEngine;

/// <summary>
/// Класс для вывода числовых тенюх
/// </summary>
public class GuiCounter : MonoBehaviour {

	//Свойтсва

	/// <summary>
	/// Свойство текущего показываемого счета
	/// </summary>
	public int Counter {
		get { return _counter; }
		set {
			_counter = value;

			UpdateCounter();
		}
	}

	/// <summary>
	/// Находится ли каунтер в видимом состоянии
	/// </summary>
	public bool IsVisible {
		get { return curState == eStates.visible; }
	}

	//SerializeFields

	/// <summary>
	/// Тип каунтера
	/// </summary>
	public eCounterType counter;

	/// <summary>
	/// Отображатель числа каунтера
	/// </summary>
	public TextMesh refText;

	/// <summary>
	/// Рендеры на которые нужно менять альфу для появления/изчезновения
	/// </summary>
	public Renderer[] refRenders;


	/// <summary>
	/// Таймаут времени появления (сек)
	/// </summary>
	public float inTimeout = 0.5f;

	/// <summary>
	/// Таймаут времени покидания видимости (сек)
	/// </summary>
	public float outTimeout = 0.5f;

	/// <summary>
	/// Таймаут времени пребывания каунтера на сцене в видимом состоянии
	/// </summary>
	public float visibleTimeout = 1f;



	//Приватные поля

	int _counter = -1;

	/// <summary>
	/// Сколько до смены состояния?
	/// </summary>
	float timeleft = -1f;

	/// <summary>
	/// Текущее состояние
	/// </summary>
	eStates curState = eStates.invisible;



	/// <summary>
	/// Инициализация
	/// </summary>
	void Start () {
		_counter = -1;
	}

	void OnEnable(){
		SetState(eStates.toIn);
	}

	/// <summary>
	/// Сделать неактивным
	/// </summary>
	public void Hide() {
		switch (curState) {
		//Уже уходит или просто неактивен
		case eStates.toOut:
		case eStates.invisible:						break;

		//Что-то еще делает, запускаем уход
		default:									SetState(eStates.toOut);					break;
		}
	}

	/// <summary>
	/// Обновление
	/// </summary>
	void Update () {
		if (curState == eStates.invisible){
			if (gameObject.active)
				gameObject.SetActiveRecursively(false);
			return;
		}

		//Таймер
		if (timeleft >= 0f) {
			timeleft -= Timer.RealDelta;
			if (timeleft <= 0f){
				timeleft = -1f;
				NextState();
			}
		}

		//Апдейт данных
		int newCount = GetCounter();
		if (newCount != _counter)
			Counter = newCount;

		switch (curState) {
		case eStates.toIn:							UpdateMaterials();							break;
		case eStates.toOut:							UpdateMaterials();							break;
		}
	}

	/// <summary>
	/// Передвинуть на следующее состояние (нужно для таймауторв)
	/// </summary>
	void NextState() {
		switch (curState) {
		case eStates.invisible:						SetState(eStates.toIn);						break;
		case eStates.toIn:							SetState(eStates.visible);					break;
		case eStates.visible:						SetState(eStates.toOut);					break;
		case eStates.toOut:							SetState(eStates.invisible);				break;
		}
	}

	/// <summary>
	/// Задать состояние
	/// </summary>
	/// <param name='st'>
	/// Состояние
	/// </param>
	void SetState(eStates st) {
		curState = st;

		switch (st) {
		case eStates.invisible:
			gameObject.SetActiveRecursively(false);													break;
		case eStates.toIn:
			if (!gameObject.active) gameObject.SetActiveRecursively(true);
			timeleft = inTimeout;
			UpdateMaterials();																		break;
		case eStates.visible:
			if (!gameObject.active) gameObject.SetActiveRecursively(true);
			timeleft = visibleTimeout;
			UpdateMaterials();																		break;
		case eStates.toOut:
			if (!gameObject.active) gameObject.SetActiveRecursively(true);
			timeleft = outTimeout;
			UpdateMaterials();																		break;
		}
	}

	/// <summary>
	/// Обновить материалы
	/// </summary>
	void UpdateMaterials() {
		switch (curState) {
		case eStates.toIn:
			if (inTimeout <= 0f || timeleft <= 0f)
				SetAlpha(1f);
			else
				SetAlpha(Mathf.Clamp01(1f - timeleft/inTimeout));
			break;
		case eStates.visible:
			SetAlpha(1f);
			break;
		case eStates.toOut:
			if (outTimeout <= 0f || timeleft <= 0f)
				SetAlpha(0f);
			else
				SetAlpha(Mathf.Clamp01(timeleft/outTimeout));
			break;
		case eStates.invisible:
			SetAlpha(0f);
			break;
		}
	}

	/// <summary>
	/// Задать альфу
	/// </summary>
	/// <param name='alpha'>
	/// Альфа
	/// </param>
	void SetAlpha(float alpha) {
		if (refRenders == null) return;
		foreach (var rend in refRenders) {
			if (rend == null) continue;
			if (!rend.material.HasProperty("_Color")) continue;
			Color c = rend.material.color;
			c.a = alpha;
			rend.material.color = c;
		}
	}


	/// <summary>
	/// Получить значение счетчика
	/// </summary>
	/// <returns>
	/// Счетчик
	/// </returns>
	private int GetCounter() {
		int cnt = 0;
		switch (counter){
		case eCounterType.gems:
			cnt = ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt);
			break;
		case eCounterType.score:
			cnt = GameStats.instance.SessionScore;
			break;
		case eCounterType.bestScore:
			cnt = ProfileData.instance.GetIntData(ProfileData.eDataId.record);
			break;
		}
		return cnt;
	}

	/// <summary>
	/// Обновить число во внутренностях (если надо)
	/// </summary>
	void UpdateCounter() {
		if (refText != null)
			refText.text = string.Empty + _counter;
	}

	/// <summary>
	/// Активировать объект
	/// </summary>
	public void TryActivate() {
		gameObject.SetActiveRecursively(true);
	}

	/// <summary>
	/// Тип каунтера
	/// </summary>
	public enum eCounterType {
		none,
		gems,
		score,
		bestScore
	}
	
	enum eStates {
		toIn,
		toOut,
		visible,
		invisible
	}
}
