/*
 * Shows one progress dialog at a time, created through the static Instance, which returns early
 * while current is set. Callers feed it through Text, TotalCount, CurrentCount or the
 * setProgressInfo overloads; the property setters only raise m_isChanged, and Update copies text
 * and counts to the labels on the next frame. State drives the life cycle: Initializing keeps the
 * panel hidden for one second unless showImmediate is set, Updating shows the panel and collider,
 * the Close button sets Abort and raises Aborted, and Complete destroys the object in Update after
 * a delay. Dispose destroys it at once.
 */
using System;
using Studio.DataModel.Info;
using Studio.View.Data;
using UnityEngine;

public class ProgressBox : MonoBehaviour, Studio.Presentation.UI.Presenters.IProgressBox, IDisposable {
    /// <summary>
    /// Shows current, total and a percent right-aligned in three characters, so 25 of 200 gives "25
    /// / 200 (  12 % )".
    /// </summary>
    const string NUMBER_INFO_FORMAT = "{0} / {1} ( {2,3:d} % )";
    /// <summary>
    /// Set by Instance, and cleared in OnDestroy or by the Complete branch of Update.
    /// </summary>
    public static ProgressBox current;

    private Transform trsContents;
    private UIPanel contetnsPanel;
    private Collider collider;
    private UILabel labelTextInfo;
    private UILabel labelNumberInfo;
    private UIProgressBar progressBar;
    private string _initiatorKey;
    private GameObject close_Go;

    private long mTotalCount;
    private long mCurrentCount;
    private string mText;

    private float m_initializedTimeInSec;
    private bool m_isChanged;

    public event Action Aborted;
    public string Text {
        get {
            return mText;
        }

        // A differing value raises m_isChanged, and the label is written by the next Update.
        set {
            if (mText != value) {
                m_isChanged = true;
                mText = value;
            }
            mText = value;
        }
    }

    public long TotalCount {
        get {
            return mTotalCount;
        }

        set {
            if (mTotalCount != value) {
                m_isChanged = true;
                mTotalCount = value;
            }
        }
    }

    public long CurrentCount {
        get {
            return mCurrentCount;
        }

        set {
            if (mCurrentCount != value) {
                m_isChanged = true;
                mCurrentCount = value;
            }
        }
    }

    public static void Instance(bool allowAbort = true, bool showImmediate = true, int depth = 13, string initiatorKey = null) {

        // It has been already instantiated. Maybe it's multi-threaded. 
        if (current != null) {
            return;
        }

        // Create new object
        GameObject ins = (GameObject)Instantiate(Resources.Load("ProgressBox"));

        var panelForOverlay = GameObject.Find("PanelForOverlay");
        if (panelForOverlay != null)
        {
            ins.transform.SetParent(panelForOverlay.transform);
        }
        ins.transform.localScale = Vector3.one;
        ins.transform.localPosition = Vector3.zero;

        current = ins.GetComponent<ProgressBox>();
        current.init(allowAbort, showImmediate, depth, initiatorKey);
	}

    /// <summary>
    /// インジゲータの作成主を指定
    /// </summary>
    /// <param name="initiatorKey">Progressインジゲータの作成主</param>
    public void SetInitiatorKey(string initiatorKey) {
        _initiatorKey = initiatorKey;
    }

    public bool IsAborted {
        get {
            return State == ProgressBoxState.Abort;
        }
    }
    public ProgressBoxState State { get; private set; }

    public void getComponents() {

        collider = transform.GetComponent<Collider>();
        trsContents = transform.Find("Contents");
        contetnsPanel = trsContents.GetComponent<UIPanel>();
        labelTextInfo = trsContents.Find("Text Information").GetComponent<UILabel>();
        labelNumberInfo = trsContents.Find("Number Info").GetComponent<UILabel>();
        progressBar = trsContents.Find("Progress Bar").GetComponent<UIProgressBar>();
        close_Go = trsContents.Find("Close").gameObject;
    }

    /// <summary>
    /// The counts reach the bar and number label at once, while the text waits for the next Update.
    /// </summary>
    public void setProgressInfo(int inputProgressNum,int inputTotalNum, string textInfo) {
        Text = textInfo;
        setCurrentPercentage(inputProgressNum, inputTotalNum);
        UpdatePercentage();
    }

    public void setProgressInfo(int inputProgressNum, int inputTotalNum) {
        setCurrentPercentage(inputProgressNum, inputTotalNum);
        UpdatePercentage();
    }

    public void setProgressInfo(string textInfo) {
        Text = textInfo;
    }
    
    /// <summary>
    /// Studioプログレス表示インターフェイス
    /// </summary>
    /// <param name="progressData"></param>
    public void SetProgressInfo(BasicProgressData progressData) {
        setProgressInfo((int)progressData.ProgressValue, (int)progressData.Total, progressData.Text);
    }

    /// <summary>
    /// プログレスバーの進捗度合い％をフォーマット化
    /// </summary>
    /// <param name="inputProgressNum"></param>
    /// <param name="inputTotalNum"></param>
    private void setCurrentPercentage(long inputProgressNum, long inputTotalNum) {
        // Writes the fields directly, so count changes here do not raise m_isChanged; each caller
        // follows with UpdatePercentage.
        mCurrentCount = inputProgressNum;
        mTotalCount = inputTotalNum;
    }
    /// <summary>
    /// プログレスバーの現時点の進捗%を説明するための文章を更新する処理
    /// 
    /// </summary>
    private void UpdatePercentage() {
        // A count of zero gives an empty bar without dividing; the percent is truncated, so 199 of
        // 200 shows 99.
        progressBar.value = (mCurrentCount == 0) ? (0f) : (float)mCurrentCount / (float)mTotalCount;
        labelNumberInfo.text = string.Format(NUMBER_INFO_FORMAT, mCurrentCount, mTotalCount, (int)(progressBar.value * 100f));
    }
    /// <summary>
    /// シュラプログレスバーの文章が直にされる処理
    /// </summary>
    /// <param name="textInfo"></param>
    private void setTextInfo(string textInfo) {
        if (labelTextInfo == null) {
            return;
        }
        labelTextInfo.text = textInfo;
    }

    /// <summary>
    /// インジゲータのCompleteしたことを実施
    /// </summary>
    /// <param name="initiatorKey">Initiator Key</param>
    public bool Complete(string initiatorKey = null) {
        // A mismatched key leaves State unchanged and still returns true; a box created without a
        // key is completed by a call without one.
        if (_initiatorKey != initiatorKey) {
            return true;
        }
        State = ProgressBoxState.Complete;
        return true;
    }
    public void init(bool allowAbort,bool showImmediate = true, int depth = 13, string initiatorKey = null) {
        _initiatorKey = initiatorKey;

        // Without showImmediate, Update adds the filter tag later, when Initializing gives way to
        // Updating.
        if (showImmediate) {
            UICamera.filterEventNotifyByTag.Add("ProgressBox");
        }
        m_initializedTimeInSec = Time.time;
		State = ProgressBoxState.Initializing;
        getComponents();
        contetnsPanel.enabled = false;
        contetnsPanel.depth = depth;
        
        if (allowAbort) {
            close_Go.SetActive(true);
            close_Go.GetComponent<UIEventListener>().onClick += obj => {
	                Debug.Log("OnClick Close");
	                State = ProgressBoxState.Abort;
	                Aborted?.Invoke();
	            };
        }
        else {
            close_Go.SetActive(false);
        }

        setProgressInfo(0, 1, "Initializing...");

        if (showImmediate) {
            State = ProgressBoxState.Updating;
            // A -1 start time plus this direct Update shows the panel now; it also lets a later
            // Complete destroy the box on its first Update once Time.time passes 0.5.
            m_initializedTimeInSec = -1;
            Update();
        }

    }

    void OnDestroy() {
        current = null;
        UICamera.filterEventNotifyByTag.Remove("ProgressBox");
    }

    void Update() {
        if (m_isChanged) {
            m_isChanged = false;
            setTextInfo(mText);
            UpdatePercentage();
        }

		switch (State) {
			case ProgressBoxState.Initializing:
				// A box started at time 10 switches to Updating on the first frame after 11, so a
				// job that completes sooner never shows the panel.
				if (m_initializedTimeInSec + 1.0f < Time.time) {
                    UICamera.filterEventNotifyByTag.Add("ProgressBox");
                    State = ProgressBoxState.Updating;
				}
				return;
			case ProgressBoxState.Updating:
				if (contetnsPanel.enabled == false) {
					contetnsPanel.enabled = true;
				}
				if (collider.enabled == false) {
					collider.enabled = true;
				}
                return;
            case ProgressBoxState.Abort:
				m_initializedTimeInSec = -1;
				return;
			case ProgressBoxState.Complete:
				// The 1.5 seconds count from init, not from Complete: a box started at 10 and
				// completed at 12 is destroyed on its next Update, and after Abort or
				// showImmediate the start time is -1.
				if (m_initializedTimeInSec + 1.5f < Time.time) {
					DestroyImmediate(gameObject);
					current = null;
				}
				return;
		}

    }

    public void Dispose() {
        
        // Unity's bool check is false for a destroyed object, so disposing after the Complete
        // branch has already destroyed it does nothing.
        if (this) {
            DestroyImmediate(gameObject);
           
        }
    }
}
