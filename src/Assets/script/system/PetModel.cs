/*
 * Base class for the pet models shown in pet cameras. It wraps the child Animator's motion
 * triggers, the pose for the texture and detail views, and drag-to-rotate in the detail view.
 * OnRotate adds up the dragged angle. RotateBack brings that angle into -180..180 and runs
 * RotatingBack, which turns the model back at 500 degrees per second. At the end it snaps to
 * imgAngles, unless StopRotateBack interrupted it. The skill request helpers listen once for a
 * PetUseSkill reply and record whether ret was 0.
 */
using System.Collections;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public abstract class PetModel : MonoBehaviour
{
    public int id;
    protected Animator animator;
    protected GameObject tailEffect;

    //适应图鉴中宠物的大小
    private Animator animScale;
    protected Vector3 imgPos, imgAngles;
    protected float imgScale, detailScale;
    /// <summary>
    /// Net degrees dragged since the last enable; RotatingBack drives it toward zero.
    /// </summary>
    private float rotate;
    /// <summary>
    /// isRotatingBack means a return should end with a snap to imgAngles. hold means a touch
    /// stopped a return midway and the model keeps its current angle.
    /// </summary>
    private bool isRotatingBack, hold;
    private Coroutine c;
    protected bool isUseRequestBack, useSkillSucc;

    /*图鉴中宠物的旋转
     * 在UIPetDetail打开时会直接将PetModel显示，并播放以下协程
     * 左右拖动时调用OnRotate改变状态，各状态及变换应该先于协程执行
     * 当手指松开时调用RotateBack 修改状态到回正过程中，而协程根据状态改变执行
     * 当手指再次按下屏幕，而此时宠物正在自主旋转回去的过程中，则需要调用StopRotateBack回正停止，此后会保持当前角度不旋转
     */

    public abstract IEnumerator UseSkill(Hashtable ht = null);

    public abstract IEnumerator ShowTime();

    protected virtual void Awake()
    {
        // The motion animator comes from the first child, leaving the root Animator for the scale
        // animation, which stays disabled until PlayAnimScale.
        animator = transform.GetChild(0).GetComponentInChildren<Animator>();
        animScale = GetComponent<Animator>();
        if (animScale != null)
        {
            animScale.enabled = false;
        }
        transform.position = Vector3.up * 1000;
    }

    public virtual IEnumerator ShowClickMotion()
    {
        PlayHappyMotion();
        yield return new WaitForSeconds(3);
    }

    public virtual IEnumerator PlayUIDetailShowMotion()
    {
        PlayIdleMotion();
        PlayUIDetailShowMotion(new Vector3(3.09f, 0.73f, -9.4f), imgPos, 0.427177f, detailScale, 0.65f);
        yield return new WaitForSeconds(0.65f);
    }

    protected virtual void PlayUIDetailShowMotion(Vector3 startPos, Vector3 tarPos, float startScale, float tarScale, float duration)
    {
        // Animation runs at triple speed during the tween and back at normal speed when it
        // completes. The click motion starts only if the model is still active, since
        // StartCoroutine cannot run on an inactive object.
        animator.speed = 3;
        transform.localScale = Vector3.one * startScale;
        transform.localPosition = startPos;
        HOTween.To(transform, duration, new TweenParms().Prop("localScale", Vector3.one * tarScale).Prop("localPosition", tarPos)
            .OnComplete(() =>
            {
                animator.speed = 1f;
                if (!gameObject.activeInHierarchy)
                {
                    return;
                }
                StartCoroutine(ShowClickMotion());
            }));
    }

    private void OnEnable()
    {
        // Every enable clears the rotation state, so a pet shown again starts with no recorded
        // rotation.
        rotate = 0;
        hold = false;
        isRotatingBack = false;
        c = null;
    }

    public void OnRotate(float rotate)
    {
        transform.Rotate(Vector3.down, rotate);
        this.rotate += rotate;
    }

    public bool rotatingBack
    {
        get
        {
            // Also true within 5 degrees of the start angle. PetShow then calls RotateBack on a
            // quick tap instead of playing the click motion.
            return isRotatingBack || Mathf.Abs(rotate) < 5;
        }
    }

    public bool holding
    {
        get
        {
            return hold;
        }
    }

    public void RotateBack()
    {
        isRotatingBack = true;
        hold = false;
        // Example: rotate 400 becomes 40; rotate 300 becomes -60, so the return takes the shorter
        // way round.
        rotate %= 360;
        if (rotate > 180)
        {
            rotate -= 360;
        }
        else if (rotate < -180)
        {
            rotate += 360;
        }
        //如果此协程已经存在则停止掉之前的再开启 如果协程这一帧就执行完了在这stopcoroutine也不会出错
        if (c != null)
        {
            StopCoroutine(c);
        }
        c = StartCoroutine(RotatingBack());
    }

    private IEnumerator RotatingBack()
    {
        float angles;
        do
        {
            yield return null;
            angles = Time.deltaTime * 500;
            transform.Rotate(rotate < 0 ? Vector3.down : Vector3.up, angles);
            // Example: rotate -60 at 50 fps steps 10 degrees per frame and leaves the loop at -10
            // after five frames. The snap to imgAngles covers the rest.
            rotate -= Mathf.Sign(rotate) * angles;
        } while (!hold && Mathf.Abs(rotate) > angles);

        if (isRotatingBack)
        {
            transform.localEulerAngles = imgAngles;
        }
        isRotatingBack = false;
        c = null;
    }

    public virtual void ShowTailEffect()
    {

    }

    public void DestoryTailEffect()
    {
        if (tailEffect != null)
        {
            // Once destroyed, the Unity object compares equal to null, so a later ShowTailEffect
            // override that checks for null creates a fresh effect.
            Destroy(tailEffect);
        }
    }

    public void StopRotateBack()
    {
        // Only a return in progress becomes a hold. hold ends the running RotatingBack loop and,
        // with isRotatingBack now false, skips the snap.
        if (isRotatingBack)
        {
            hold = true;
        }
        isRotatingBack = false;
    }

    protected void PlayAnimScale()
    {
        if (animScale == null)
        {
            return;
        }
        animScale.enabled = true;
        animScale.SetTrigger("Scale");

    }

    protected void StopAnimScale()
    {
        if (animScale == null)
        {
            return;
        }
        animScale.enabled = false;
    }

    public void PlayIdleMotion()
    {
        animator.speed = 1;
        animator.SetTrigger("Idle");
    }

    public void PlayHappyMotion()
    {
        animator.speed = 1;
        animator.SetTrigger("Happy");
    }

    public virtual void PlaySwimMotion()
    {
        animator.speed = 1;
        animator.SetTrigger("Swim");
    }

    public void PlaySpecialMotion()
    {
        animator.speed = 1;
        animator.SetTrigger("Special");
    }

    protected void PlaySkillMotion()
    {
        animator.speed = 1;
        animator.SetTrigger("Skill");
    }

    /// <summary>
    /// Call before each skill request; the listener removes itself on the first reply.
    /// </summary>
    protected void InitAndListenSkillRequest()
    {
        isUseRequestBack = false;
        useSkillSucc = false;
        EventCenter.AddListener("PetUseSkill", OnUseSkillResult);
    }

    protected virtual void OnUseSkillResult(object obj)
    {
        EventCenter.RemoveListener("PetUseSkill", OnUseSkillResult);
        isUseRequestBack = true;
        var ht = (Hashtable)obj;
        // A reply whose ret is 0 counts as success; any other value counts as failure.
        useSkillSucc = (int)ht["ret"] == 0;
    }

    /// <summary>
    /// 设置宠物在图片中的位置或者详情中的位置
    /// </summary>
    /// <param name="isModel">是否是详情界面</param>
    public void SetTexturePosition(bool isModel)
    {
        transform.localPosition = imgPos;
        transform.localEulerAngles = imgAngles;
        // Both views share position and angles; only the scale differs.
        transform.localScale = Vector3.one * (isModel ? detailScale : imgScale);
    }
}
