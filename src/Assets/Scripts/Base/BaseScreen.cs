/*
 * Handles input for the screen that InterfaceManager marks as current, turning TouchController's
 * touch state into calls on ScreenElement children: the first touched frame hit-tests from
 * rootElement, later frames forward MouseMove, and release sends MouseEnd. ActivateScreen either
 * replaces the current screen or overlays it, remembering the covered screen so EndScreen can hand
 * control back through ReturnToScreen. Launch saves the TouchController state and switches it to
 * interface mode, and EndScreen restores that saved state only for the drawSymbol, attack and
 * fatality states.
 */
using UnityEngine;

public class BaseScreen : BaseEvent
{
	public ScreenElement				rootElement;
	
	private bool						isTouch = false;
	private ScreenElement				touchedElement = null;
	private ScreenElement				touchedTopElement = null;
		
	//is show all childrens witch component RECURSIVELY
	public bool							selfAllActivate = false;
	
	//it is hidden or close screen
	public bool							isOverlayScreen = false;

	private TouchController.eState		prevTouchControllerState = TouchController.eState.inInterface;
	
	private BaseScreen					overlayedScreen = null;

	protected virtual void Awake()
	{
		SetupInstance();
	}

	public virtual bool SetupInstance()
	{
		rootElement = null;
		
		// Passing true includes inactive children, so elements hidden at startup are registered
		// with this screen too.
		ScreenElement[] objList = GetComponentsInChildren<ScreenElement>(true);
		foreach (ScreenElement curObj in objList) {
			curObj.AddToScreen(this);
		}
		
		overlayedScreen = null;
		return true;
	}
	
	protected virtual void ScreenUpdate()
	{
		
	}
	
	void Update()
	{
		if (InterfaceManager.instance.disableInput) {
			return;
		}
		
		if (InterfaceManager.instance.curActiveScreen != this) {
			return;
		}
		
		ScreenUpdate();
		
		// The first frame of a touch hit-tests and picks elements; later frames of the same touch
		// only feed moves to the elements picked then.
		if (TouchController.instance.IsTouch) {
			Vector2 touchPos = TouchController.instance.TouchPos;
			if (isTouch) {
				if (touchedTopElement != null) {
					touchedTopElement.MouseMove(touchPos);
				}
				if (touchedElement != null) {
					touchedElement.MouseMove(touchPos);
				}
			}
			else {
				isTouch = true;
				touchedTopElement = null;
				
				// resDist is passed by reference, so it is set to 20000 again before the second
				// search to keep the first result from changing it.
				float resDist = 20000f;
				touchedElement = (rootElement == null) ? null : rootElement.ClickElement(touchPos, ref resDist, null);
				
				if (touchedElement != null) {
					
					// A click-transparent hit is kept as the top element, and the search runs
					// again with it passed in to find what lies beneath. If nothing is found, the
					// transparent element becomes the only touched one.
					if (touchedElement.IsClickTransparent()) {
						touchedTopElement = touchedElement;
						
						
						resDist = 20000f;
						touchedElement = rootElement.ClickElement(touchPos, ref resDist, touchedTopElement);
						
						if (touchedElement == null) {
							touchedTopElement.underTransparent = null;
							touchedElement = touchedTopElement;
							touchedTopElement = null;
						}
					}
					
					if (touchedTopElement != null) {
						touchedTopElement.underTransparent = touchedElement;
						
						// The rival registered is the top element, but its depth comes from the
						// element under it.
						InterfaceManager.instance.AddTouchRival(touchedTopElement, touchedElement.transform.position.z);
					}
					else {
						InterfaceManager.instance.AddTouchRival(touchedElement, touchedElement.transform.position.z);
					}
				}
			}
		}
		else {
			// Release is reported once, on the first frame without a touch, because isTouch is
			// cleared here.
			if (isTouch) {
				isTouch = false;
				
				if (touchedTopElement != null) {
					touchedTopElement.MouseEnd();
				}
				if (touchedElement != null) {
					touchedElement.MouseEnd();
				}
			}
		}
		
		// Device keys are read only while this screen is current and input is enabled.
		switch(PluginDeviceKey.GetDeviceKeyDown()) {
		case PluginDeviceKey.eDeviceKeyDown.kBack:
			PressBackButton();
			break;
			
		case PluginDeviceKey.eDeviceKeyDown.kMenu:
			PressMenuButton();
			break;
		}
	}
	
	protected virtual void PressBackButton()
	{
	}
	
	protected virtual void PressMenuButton()
	{
	}
		
	protected virtual void Launch()
	{
		if (TouchController.instance != null) {
			// Saved before the switch so EndScreen can hand the previous state back.
			prevTouchControllerState = TouchController.instance.State;
			
			TouchController.instance.SetState(TouchController.eState.inInterface);
		}
	}
	
	public void ActivateScreen(bool isActive = true)
	{
		if (isActive) {
			if (InterfaceManager.instance.curActiveScreen != this) {
				// An overlay leaves the covered screen as it is and stores it; otherwise the
				// current screen is ended through ActivateScreen(false). Launch runs even when
				// this screen was already current.
				if (isOverlayScreen) {
					overlayedScreen = InterfaceManager.instance.curActiveScreen;
				}
				else if (InterfaceManager.instance.curActiveScreen != null) {
					InterfaceManager.instance.curActiveScreen.ActivateScreen(false);
				}
				
				InterfaceManager.instance.curActiveScreen = this;
			}
			
			if (selfAllActivate) {
				gameObject.SetActiveRecursively(true);
			}
			else {
				gameObject.active = true;
			}
			
			Launch();
		}
		else {
			EndScreen();			
		}
	}
	
	protected virtual void EndScreen()
	{
		//set active parent screen or null, if exite from the interface
		if (InterfaceManager.instance.curActiveScreen == this) {
			if (isOverlayScreen) {
				InterfaceManager.instance.curActiveScreen = overlayedScreen;
				if (overlayedScreen != null) {
					overlayedScreen.ReturnToScreen();
				}
			}
			else {
				InterfaceManager.instance.curActiveScreen = null;
			}
		}

		gameObject.SetActiveRecursively(false);
		
		if (TouchController.instance != null) {
			// Only these three saved states are restored; any other saved state leaves the
			// controller in its current state.
			if (prevTouchControllerState == TouchController.eState.drawSymbol ||
				prevTouchControllerState == TouchController.eState.attack ||
				prevTouchControllerState == TouchController.eState.fatality) {
			
				TouchController.instance.SetState(prevTouchControllerState);
			}
		}
	}
	
	/// <summary>
	/// Resets every tracked element except sender. With a top element T over E and sender T, E is
	/// reset and replaced by T, so T stays tracked as the only touched element.
	/// </summary>
	public void ResetAllTouches(ScreenElement sender)
	{
		if (touchedTopElement != null && sender != touchedTopElement) {
			touchedTopElement.ResetTouching();
			touchedTopElement = null;
		}
		if (touchedElement != null && sender != touchedElement) {
			touchedElement.ResetTouching();
			touchedElement = touchedTopElement;
			touchedTopElement = null;
		}
	}
	
	
	public virtual void ReturnToScreen()
	{
	}
}
