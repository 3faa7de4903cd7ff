/*
 * Shows the daily bonus panel. CreateAndShow instantiates the prefab under a parent and calls
 * InitAndShow, which starts the show animation and lays out one reward item per child of
 * itemsContainer from DBHandler's daily bonus data. At most one item stays clickable. Clicking it
 * credits gems, posts a notification and an analytics event, then hides the panel and destroys it
 * after a delay.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyBonusScript : MonoBehaviour 
{
	/// <summary>
	/// Child i is paired with DBHandler.instance.dailyBonusList[i]. Each child needs a Button, an
	/// Animator, a ParticleSystem below it, and children named bonusGemCount, bar and gemIcon,
	/// because InitAndShow dereferences all of them without checks.
	/// </summary>
	public RectTransform 	itemsContainer;

	private Animator 		mAnimator;
	
	private int 			mIsShowHash 		= Animator.StringToHash ( "isShow" );

	private Material		mNormalMaterial;
	private Material		mGrayMaterial;

	public DailyBonusScript ()
	{

	}

	void Awake ()
	{
		mNormalMaterial		= Resources.Load<Material> ( "Materials/ui_default" );
		mGrayMaterial		= Resources.Load<Material> ( "Materials/ui_gray" );
	}
	
	public static void CreateAndShow ( Transform parent )
	{
		GameObject			go		= GameObject.Instantiate<GameObject> ( Resources.Load<GameObject> ( "prefabs/Panel/DailyBonusPanel" ) );
		go.transform.SetParent ( parent, false );

		var					script	= go.GetComponent<DailyBonusScript> ();
		script.InitAndShow ();
	}
	
	/// <summary>
	/// InitAndShow relies on the materials that Awake loads. Today's index is the count of stored
	/// bonus dates minus one, capped at 4. For example, 3 dates give index 2 and 8 dates give 4.
	/// With no dates the index is -1, so every item is disabled and greyed.
	/// </summary>
	private void InitAndShow ()
	{
		mAnimator 					= gameObject.GetComponent<Animator>();

		mAnimator.enabled 			= true;
		
		mAnimator.SetBool(mIsShowHash, true);

		int todayIndex = (DBHandler.instance.dailyBonusDateStringList.Count - 1);
		if(todayIndex > 4) todayIndex = 4;

		for ( int i = 0; i < itemsContainer.childCount; ++ i )
		{
			var						itemTransform			= itemsContainer.GetChild ( i );
			var						itembutton 				= itemTransform.GetComponent<Button> ();

			// itembutton is declared inside the loop, so each lambda captures that item's own
			// button rather than the last one.
			itembutton.onClick.AddListener ( () => OnRewardClicked ( itembutton ) );

			var						itemVfxAnimator			= itemTransform.GetComponent<Animator> ();
			var						itemParticleSystem		= itemTransform.GetComponentInChildren<ParticleSystem> ();

			var						itemCountText			= itemTransform.Find ( "bonusGemCount" ).GetComponent<Text> ();
			var						itemBar					= itemTransform.Find ( "bar" ).GetComponent<Image> ();
			var						itemLogo				= itemTransform.Find ( "gemIcon" ).GetComponent<Image> ();

			itemCountText.text									= string.Format ( "x {0}", DBHandler.instance.dailyBonusList[i].ToString() );

			itemBar.material									= ( i > todayIndex ) ? mGrayMaterial : mNormalMaterial;

			// Items before today keep the normal material but are disabled, today's item gets its
			// button, effect animator and particles turned on, and later items are disabled and
			// greyed below.
			if ( i != todayIndex )
			{
				itembutton.enabled								= false;
				itemVfxAnimator.enabled							= false;
				itemParticleSystem.gameObject.SetActive ( false );
				itembutton.image.color							= Color.white;
			}
			else
			{
				itembutton.enabled								= true;
				itemVfxAnimator.enabled							= true;				
				itemParticleSystem.gameObject.SetActive ( true );
			}

			if( i > todayIndex )
			{
				itemBar.material								= mGrayMaterial;
				itemLogo.material								= mGrayMaterial;

				itemCountText.color								= Color.gray;
			}

		}
	}
	
	private void HideAndDestroy ()
	{
		mAnimator.SetBool ( mIsShowHash, false );
		// Destroy takes the delay in seconds, so the object lives on for
		// Config.PANEL_DESTROY_DELAY after the show flag is cleared.
		Destroy ( gameObject, Config.PANEL_DESTROY_DELAY );
	}

	private void OnRewardClicked ( Button sender )
	{
		// The reward index is the clicked button's position in this array. It matches the child
		// index used in InitAndShow only while each item carries exactly one active Button and no
		// other Buttons sit under the container.
		var							allButtons					= itemsContainer.GetComponentsInChildren<Button> ();

		for ( int i = 0; i < allButtons.Length; ++ i )
		{
			if ( sender == allButtons[i] )
			{
				int bonusGems = System.Convert.ToInt32(DBHandler.instance.dailyBonusList[i]);
				DBHandler.instance.AddGem(bonusGems);
				DBHandler.instance.dailyReward = true;
				NotificationCenter.defaultCenter.PostNotification(this, "OnPurchaseDoneNotifycation");
				// flurryParam
				Util.FLURRYPARAM flurryParam;										
				flurryParam								= new Util.FLURRYPARAM ();
				flurryParam.reset ();
				Util.setFlurryInfo ("rewardBonus_event", flurryParam);

				
				HideAndDestroy ();
				
				break;
			}

		}
	}
}
