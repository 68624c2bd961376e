/*
 * Plays a timeline cutscene behind a fade to white, then puts the scene into its boss-encounter
 * state and saves a checkpoint. StartCutscene, or holding C and U while pressing T, runs
 * FadeToWhite, which plays the PlayableDirector. When the serialized EndCutscene flag turns true,
 * Update calls EndOfCutscene once. On load, a saved MansonCheckpoint of 2 skips the cutscene and
 * calls EndOfCutscene one frame later. EnemyDefeated clears the scared faces and brings the
 * examinable objects back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

public class CutSceneTrigger : MonoBehaviour
{
    [SerializeField] private GameObject ExaminableActors;
    [SerializeField] private GameObject SoftWallObject;
    [SerializeField] private GameObject DoorKnob;
    [SerializeField] private Light HornLight;
    [SerializeField] private GameObject Ponamaton;// このシーンでのボスキャラクター　ポナマトン
    [SerializeField] private FaceControl RarityFace;// ポナマトンに対してのユーザーの初期リアクションを設定するために使う。
    [SerializeField] private FaceControl SweetieFace;// ポナマトンに対してのユーザーの初期リアクションを設定するために使う。
    [SerializeField] private Light MainLight;
    [SerializeField] private bool EndCutscene;// カットシーンのフラグ
    [SerializeField] private AudioSource music;
    [SerializeField] private Rigidbody stool;

    /// <summary>
    /// At -1 the saved checkpoint is left alone. Any other value overwrites MansonCheckpoint in
    /// Awake, before Start reads it, so 2 here opens the scene straight in its post-cutscene state.
    /// </summary>
    [SerializeField] private int setCheckpoint = -1;

    /// <summary>
    /// Set the first time Update sees EndCutscene true and never reset.
    /// </summary>
    private bool secondFlag;
    PlayableDirector cutScene;// タイムラインで作製したカットシーン

    [SerializeField] Image whiteScreen;

    CameraPivotCtrl CameraPivotObject;
    GameObject MainCanvas;
    PalInDanger PalInDanger;
    PalWandering PalWandering;

    void Awake()
    {
        if (setCheckpoint != -1)
        {
            PlayerPrefs.SetInt("MansonCheckpoint", setCheckpoint);
        }
    }

    void Start()
    {
        CameraPivotObject = FindAnyObjectByType<CameraPivotCtrl>();
        MainCanvas = FindFirstObjectByType<Canvas>().gameObject;

        cutScene = GetComponent<PlayableDirector>();

        GameObject pal = FindAnyObjectByType<PalManager>().gameObject;
        PalInDanger = pal.GetComponent<PalInDanger>();
        PalWandering = pal.GetComponent<PalWandering>();

        if (PlayerPrefs.HasKey("MansonCheckpoint") && PlayerPrefs.GetInt("MansonCheckpoint") == 2)
        {
            StartCoroutine(WaitEndofCut());
        }
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.C) && Input.GetKey(KeyCode.U) && Input.GetKeyDown(KeyCode.T))
        {
            StartCutscene();
        }

        if (EndCutscene && !secondFlag)// カットシーンの終了直後に一度だけ発動
        {
            secondFlag = true;
            EndOfCutscene();
        }
    }

    public void StartCutscene()
    {
        StartCoroutine(FadeToWhite());
    }

    IEnumerator WaitEndofCut()
    {
        // Waiting one frame lets the rest of the scene finish its Start before EndOfCutscene uses
        // those objects.
        yield return null;
        EndOfCutscene();
    }

    void EndOfCutscene()
    {
        CameraPivotObject.enabled = true;
        MainCanvas.SetActive(true);
        MainLight.intensity = 0.03f;

        stool.isKinematic = false;
        stool.gameObject.AddComponent<PickableObject>();

        // Makes the overlay fully transparent again; FadeToWhite left it opaque.
        whiteScreen.color = new Color(0, 0, 0, 0);

        Ponamaton.SetActive(true);
        HornLight.enabled = false;
        SoftWallObject.SetActive(true);
        DoorKnob.SetActive(true);

        FindAnyObjectByType<Chimney>().TestStart();

        // Once Defeated is saved, only the layout above is restored: no scared faces, music, boss
        // conversation or checkpoint write.
        if (PlayerPrefs.HasKey("Defeated")) return;

        RarityFace.Scaried = true;
        SweetieFace.Scaried = true;

        PalInDanger.enabled = true;
        PalWandering.enabled = false;

        FindAnyObjectByType<LevitationCtrl>().ThrowForce = 70;
        music.Play();

        FindAnyObjectByType<MansonFirstPlayerActor>().StartConversation("Ponamaton1");

        FindAnyObjectByType<MansonFirstSweetieActor>().enabled = false;

        Speech.isAutoScrollEnabled = true;// スピーチを読み切る前に移動したら勝手に読み進む
        ExaminableActors.SetActive(false);
        FindAnyObjectByType<PlayerControl>().TargetForEyes = Ponamaton.transform.Find("Head");

        // Saved last, so a reload resumes here through Start instead of replaying the cutscene.
        PlayerPrefs.SetInt("MansonCheckpoint", 2);
        PlayerPrefs.Save();
    }

    public void EnemyDefeated()
    {
        RarityFace.Scaried = false;
        SweetieFace.Scaried = false;

        ExaminableActors.SetActive(true);
    }

    IEnumerator FadeToWhite()
    {
        whiteScreen.gameObject.SetActive(true);
        Color tempColor = whiteScreen.color;
        float alpha = 0;

        // Alpha grows by frame time, so the fade lasts about one second at any frame rate: at 60
        // fps it takes roughly 60 frames, and the last step is clamped to 1.
        while (alpha < 1)
        {
            alpha += Time.deltaTime;
            tempColor.a = Mathf.Clamp01(alpha);
            whiteScreen.color = tempColor;
            yield return null;
        }

        // Camera control and the canvas go off only once the screen is fully white; EndOfCutscene
        // turns them back on.
        CameraPivotObject.enabled = false;
        MainCanvas.SetActive(false);
        cutScene.Play();
    }
}
