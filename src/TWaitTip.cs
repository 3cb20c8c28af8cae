/*
 * Runs a spinner that turns the loading image every 0.1 seconds while shown. Given a positive
 * interval, it hides itself once that time has passed and fires a one-shot callback. Each Show
 * restarts both timers, so calling it again resets the timeout.
 */
using UnityEngine;

public delegate void DelegateWaitTip();

public class TWaitTip : MonoBehaviour {
	public GameObject WaitView;
	private float m_startTime;
	private float m_interval;
	private DelegateWaitTip onEventReadTip;
	
	public void Init(){
        this.gameObject.SetActive(true);    
        // Init must run before Show, because PlayAnimation rotates WaitView on every tick.
        WaitView = transform.FindChild("loadingimage").gameObject;
	}

	public void Show(float interval=0, DelegateWaitTip callback=null)
    {
        this.gameObject.SetActive(true);
        onEventReadTip  = callback;
        m_startTime = Time.realtimeSinceStartup;
		// Cancelling first stops repeated Show calls from stacking extra repeating invokes.
		CancelInvoke("PlayAnimation");
		CancelInvoke("CheckAnimTime");
		InvokeRepeating("PlayAnimation",0,0.1f);
        if (interval > 0)
        {
            m_interval = interval;
			InvokeRepeating("CheckAnimTime",0,1);
        }
	}
	
	public void Hide(){
        this.gameObject.SetActive(false);
		CancelInvoke("PlayAnimation");
        CancelInvoke("CheckAnimTime");
	}
	
	private void PlayAnimation() {
		WaitView.transform.RotateAround(Vector3.zero, Vector3.forward, -20);
	}

    private void CheckAnimTime()
    {
        // Checked about once a second: an interval of 2.7 hides at the first check after 2.7 seconds.
        if (Time.realtimeSinceStartup - m_startTime > m_interval)
        {
            Hide();
            if (null != onEventReadTip)
            {
                onEventReadTip();
                // Cleared so a stale callback cannot fire again after a later Show that passes
                // none.
                onEventReadTip = null;
            }
        }
    }
}
