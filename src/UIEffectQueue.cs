using UnityEngine;

/// <summary>
/// Runs in the editor too, so the effect keeps its draw order while editing, not only in play mode.
/// </summary>
[ExecuteInEditMode]
public class UIEffectQueue : MonoBehaviour {
	
	public UIWidget basewidget;
	public int rendererOffset;
	public bool runOnce;
	
	// Update is called once per frame
	void Update () {
		
		// find a renderer
		Renderer r = this.renderer;
		
		if(this.basewidget == null)
			this.basewidget = this.GetComponent<UIWidget>();
		
		if( basewidget != null && basewidget.drawCall != null && r != null)
		{
			// get queue
			int queue = basewidget.drawCall.renderQueue + this.rendererOffset;
			
			// A queue of zero or below leaves the material's queue as it is.
			if(queue > 0)
				r.sharedMaterial.renderQueue = queue;
		}
		// Until the widget has a draw call there is no queue to follow, so runOnce waits for it.
		else
			return;
		
		// In edit mode it keeps running even with runOnce set, so the order tracks widget changes.
		if(this.runOnce && Application.isPlaying)
			this.enabled = false;
	}
}
