/*
 * Loading-screen component driven by its callers. Init must run first, because it finds the
 * progress bar, label and background texture under fixed child paths and starts loading the
 * background image. Show, Hide, EnableProgress and SetProgress then work on those cached
 * references. SetProgress writes either the caller's tip or "Updating..." with a percentage, and
 * switches the bar on the first time a positive progress arrives.
 */
using UnityEngine;
using System.Collections;

public class TLoadingUI : MonoBehaviour
{
    public UILabel LabelProgress;
    public UIProgressBar SliderLoadProgress;

    private UITexture _texBG;
	// 显示进度条
	private bool m_enableProgress = false;

    /// <summary>
    /// Takes the first matching component under each child, including inactive ones. The
    /// progressbar child is required; the progress label and background are optional here.
    /// </summary>
    public bool Init(bool enableProgress = false)
    {
        gameObject.SetActive(true);

        //说明
        SliderLoadProgress = transform.FindChild("LoadPanel/progressbar").GetComponentsInChildren<UIProgressBar>(true)[0];
        Transform progressTran = transform.FindChild("LoadPanel/progress");
		if(progressTran != null)
		{
	        LabelProgress = progressTran.GetComponentsInChildren<UILabel>(true)[0];
		}
        Transform loadBg = transform.FindChild("Loadbg/loadscenebg");
        if (loadBg != null)
        {
            _texBG = loadBg.GetComponent<UITexture>();
            
        }

        // Fits the background to the screen only when GameEntry reports a nonzero adaptive type.
        if (GameEntry.Instance().AdaptiveType != 0 && _texBG != null)
            GameEntry.Instance().AdaptiveFullScreenUI(_texBG);

        StartCoroutine(SetLoadBackground());
		SliderLoadProgress.gameObject.SetActive(enableProgress);
        return true;
    }

    /// <summary>
    /// Loads the background image from the local asset path through WWW; on error the current
    /// background texture stays.
    /// </summary>
    public IEnumerator SetLoadBackground()
    {
        string filepath = UpdateManager.Instance.GetLocalAssetPath("Textures/Textures_2000.png");
        WWW www = new WWW(filepath);
        yield return www;

        if(www.error != null)
        {
            www.Dispose();
            yield break;
        }
        Texture2D tex = www.texture;
        www.Dispose();

        if(tex != null)
        {
            SetLoadingBg(tex);
        }
    }

    public void AdaptiveUI()
    {
        if (_texBG != null)
        {
            Log.Write(LogLevel.INFO, "-----LoadingUI AdaptiveFullScreenUI");
            GameEntry.Instance().AdaptiveFullScreenUI(_texBG);
        }
        
    }


    public void Show()
    {
        gameObject.SetActive(true);
        LabelProgress.gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        LabelProgress.gameObject.SetActive(false);
    }

	public void EnableProgress(bool enable)
	{
		SliderLoadProgress.gameObject.SetActive(enable);
		m_enableProgress = enable;
	}

    /// <summary>
    /// progress is a 0 to 1 fraction: 0.456 without tips shows "Updating..." followed by "45.6%",
    /// formatted with N1. Values at or below 0 show 0.0% and reset the bar.
    /// </summary>
    public void SetProgress(float progress, string tips)
    {
		if(!m_enableProgress && progress > 0)
		{
			m_enableProgress = true;
			SliderLoadProgress.gameObject.SetActive(true);
		}
        if (progress <= 0f)
        {

            if (string.IsNullOrEmpty(tips))
            {
                LabelProgress.text = StringTable.STR_47 + 0.ToString("N1") + "%";
            }
            else
            {
                LabelProgress.text = tips;
            }

            SliderLoadProgress.value = 0f;

        }
        else
        {

            if (string.IsNullOrEmpty(tips))
            {
                LabelProgress.text = StringTable.STR_47 + (progress * 100f).ToString("N1") + "%";
            }
            else
            {
                LabelProgress.text = tips;
            }

            SliderLoadProgress.value = progress;
        }
    }

    public void SetLoadingBg(Texture2D tex)
    {
        if (_texBG != null)
        {
            _texBG.mainTexture = tex;
        }
    }
}
