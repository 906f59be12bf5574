/*
 * Shows leaderboard rows of one request type: personal by default, or global or friends through
 * three buttons. Rows are fetched from the achievements manager on first access and fetched again
 * whenever the type is set. They are kept sorted by ascending rank. A null fetch leaves the list
 * null, and Count then reports zero.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.ui.MainMenu;
using System.Collections.Generic;
using System.Linq;

public class LeaderboardListUi : ItemScrollListUi<LeaderboardData>, IListDataSource<LeaderboardData>, IListEvents<LeaderboardData> {

	private List<LeaderboardData> m_ScoreList;
	public LeaderboardRequestType m_LeaderBoardType = LeaderboardRequestType.Personal;

	public PrefabButton m_GlobalButtonContainer;
	public PrefabButton m_FriendsButtonContainer;
	public PrefabButton m_PersonalButtonContainer;

	protected override void ListAwake() {
		base.ListAwake();
		
		m_GlobalButtonContainer.Button.onClick.AddListener(OnGlobal);
		m_FriendsButtonContainer.Button.onClick.AddListener(OnFriends);
		m_PersonalButtonContainer.Button.onClick.AddListener(OnPersonal);
	}

	protected override void OnListEnable() {
		m_GlobalButtonContainer.ButtonText.text = TextManager.GetLoc("LEADERBOARD_GLOBAL");
		m_FriendsButtonContainer.ButtonText.text = TextManager.GetLoc("LEADERBOARD_FRIENDS");
		m_PersonalButtonContainer.ButtonText.text = TextManager.GetLoc("LEADERBOARD_PERSONAL");
		
		base.OnListEnable();
	}

	void OnPersonal() {
		LeaderBoardType = LeaderboardRequestType.Personal;
	}

	void OnFriends() {
		LeaderBoardType = LeaderboardRequestType.Friends;
	}

	void OnGlobal() {
		LeaderBoardType = LeaderboardRequestType.Global;
	}

	public LeaderboardRequestType LeaderBoardType {
		get {
			return m_LeaderBoardType;
		}
		set {
			// Every assignment fetches again, even when the value is unchanged.
			m_LeaderBoardType = value;
			RefreshData();
		}
	}

	public List<LeaderboardData> LeaderboardDataList {
		get {
			// Fetched on first access; if the fetch returned null, each later access tries again.
			if(m_ScoreList == null) {
				RefreshData();
			}
	
			return m_ScoreList;
		}
	}
	
	public int Count {
		get {
			if(LeaderboardDataList == null) {
				// Lets the base list build zero rows instead of failing when no data came back.
				Debug.LogError("leaderbaord list null");
				return 0;
			}
			return LeaderboardDataList.Count;
		}
	}
	
	public LeaderboardData this[int _index] {
		get {
			return LeaderboardDataList[_index];
		}
	}
	
	public void OnItemSelected (LeaderboardData listItem, ListUi<LeaderboardData> sourceList)	{	
	}
	
	public bool IsListItemSelected (LeaderboardData listItem, ListUi<LeaderboardData> sourceList)	{
		return false;
	}
	
	public void OnListModified ()	{	
	}
	
	public void RefreshData () {
		var data = Manager.GetAchievements().GetLeaderboardDataForUI(m_LeaderBoardType);
		// OrderBy is a stable sort, so rows with equal rank keep the order the source gave; ranks
		// 3, 1, 2 come out as 1, 2, 3.
		m_ScoreList = data == null ? null : data.OrderBy(x => x.m_Rank).ToList();
	}
}
