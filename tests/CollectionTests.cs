/*
 * Builds the Menu scene's collection panel and its three museum panels by hand, fills the save
 * with papyrus pieces, signboard reads and level clears, then presses buttons and reads labels,
 * icons and visibility. Layout and Museum make the object tree, Collection builds it under an
 * inactive Menu root and shows the collection, and Open, PressIn and Text press a button, wait and
 * read a label. Each museum starts inactive and is reached only through its button on the
 * collection, and closing it with Cancel brings back the collection's share button.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CollectionTests : GameTest
{
	// The collection panel and its three museums (hidden until opened), as the Menu scene holds them
	internal static CollectionPanel Layout(Transform parent)
	{
		// Each of the three buttons gets a CompIcon and a CompLabel, where the collection shows
		// its completion icon and its held/total count.
		var collection = UiPartsTests.Panel<CollectionPanel>(parent, "CollectionPanel", "PapyrusButton", "KanbanButton", "MovieButton", "ShareButton");
		foreach (string n in new[] { "Papyrus", "Kanban", "Movie" })
		{
			Add<UISprite>(collection.transform, n + "Button/CompIcon");
			Add<UILabel>(collection.transform, n + "Button/CompLabel");
		}
		var papyrus = Museum<PapyrusMuseumPanel>(parent, "Papyrus");
		// Four texture slots, one per piece of a papyrus set, named 0 to 3 so that
		// Find("Textures/" + i) reaches piece i.
		for (int i = 0; i < 4; i++) Add<UITexture>(papyrus, "Textures/" + i);
		Add<NGUIComponent>(papyrus, "Textures");
		Add<UILabel>(papyrus, "TextureCaption/Label");
		var kanban = Museum<KanbanMuseumPanel>(parent, "Kanban");
		Add<NGUIComponent>(kanban, "Message");
		Add<UILabel>(kanban, "Message/Label");
		Add<UILabel>(kanban, "Caption/Label");
		// Only the movie museum gets a button beyond Cancel, LeftButton and RightButton.
		var movie = Museum<MovieMuseumPanel>(parent, "Movie", "PlayButton");
		Add<UITexture>(movie, "Thumbnail");
		Add<NGUIComponent>(movie, "Thumbnail");
		Add<UILabel>(movie, "Caption");
		// Three thumbnails, one per movie, are assigned directly from the first papyrus set; the
		// movie test expects the first to be shown and none on a movie that is not yet open.
		movie.GetComponent<MovieMuseumPanel>().mThumbnails =
			Enumerable.Range(0, 3).Select(i => Papyrus.LoadPapyrusTexture(ePapyrusName.Papyrus1, i)).ToArray();
		return collection;
	}

	static Transform Museum<T>(Transform parent, string name, params string[] buttons) where T : YieldSelectPanel
	{
		var museum = UiPartsTests.Panel<T>(parent, name + "MuseumPanel", new[] { "Cancel", "LeftButton", "RightButton" }.Concat(buttons).ToArray());
		// Kept inactive after building, so the museum appears only when its button is pressed.
		museum.gameObject.SetActive(false);
		return museum.transform;
	}

	static CollectionPanel Collection()
	{
		var root = Root("Menu");
		var collection = Layout(root.transform);
		// The yes/no dialog is part of the tree but starts inactive; the movie test finds it by
		// name after pressing PlayButton.
		UiPartsTests.YesNo<MenuYesNoDialogPanel>(root.transform).gameObject.SetActive(false);
		UiPartsTests.Load(root);
		collection.SetVisible(true);
		// Five frames after SetVisible give the collection time to fill its count labels and icons
		// before the tests read them.
		Frames(5);
		return collection;
	}

	// Opens a museum by its button on the collection
	static Transform Open(CollectionPanel collection, string name)
	{
		Press(UiPartsTests.Find(collection, name + "Button"));
		// GameObject.Find returns only active objects, so the lookup after ten frames succeeds
		// only if the museum has been opened.
		Frames(10);
		return GameObject.Find(name + "MuseumPanel").transform;
	}

	static string Text(Transform t, string path)
	{
		return t.Find(path).GetComponent<UILabel>().text;
	}

	static void PressIn(Transform museum, string button)
	{
		Press(museum.Find(button).gameObject);
		Frames(10);
	}

	[Fact]
	public void TheCollectionCountsPapyrusOf24SignboardsOfKanbanInfoAndOpenMoviesAndSharesThem()
	{
		var save = Global.gi().saveData;
		// i / 4 picks the set and i % 4 the piece, so i = 0 to 23 covers six sets of four; for
		// example i = 9 gives set 2, piece 1, and the total of 24 makes the label "24/24" and
		// turns on the Papyrus icon.
		for (int i = 0; i < 24; i++) save.AddHasPapyrus((ePapyrusName)(i / 4), i % 4);
		save.AddKanbanReadCount("IntroCurve");
		save.AddKanbanReadCount("flipflop");
		// Only the signboard and movie counts stay short of complete ("2/5", "2/3"), so their
		// icons stay off.
		save.ClearLevel("EndingLevel");
		var collection = Collection();
		var t = collection.transform;
		Assert.Equal(new[] { "24/24", "2/5", "2/3" }, new[] { "Papyrus", "Kanban", "Movie" }.Select(n => Text(t, n + "Button/CompLabel")));
		Assert.True(t.Find("PapyrusButton/CompIcon").gameObject.activeSelf);
		Assert.False(t.Find("KanbanButton/CompIcon").gameObject.activeSelf);
		Assert.False(t.Find("MovieButton/CompIcon").gameObject.activeSelf);

		Press(UiPartsTests.Find(collection, "ShareButton"));
		// Pressing Share writes its text to the log, which carries the same three counts shown on
		// the labels.
		Assert.Contains(HostHook.LogLines, l => l.StartsWith("Share: 収集率 パピルス:24/24, 石碑:2/5, ムービー:2/3"));
		Assert.Empty(Errors());
	}

	[Fact]
	public void TheKanbanMuseumShowsAReadSignboardsTextAndQuestionMarksForAnUnreadOne()
	{
		// Only the first signboard is read and cleared, so page 1 shows its text and stage name
		// while page 2 shows question marks for both.
		Global.gi().saveData.AddKanbanReadCount("IntroCurve");
		Global.gi().saveData.ClearLevel("IntroCurve");
		var collection = Collection();
		var museum = Open(collection, "Kanban");
		Assert.StartsWith("ここは永久機関の塔。", Text(museum, "Message/Label"));
		// The caption is the stage name in angle brackets followed by page/total, here page 1 of
		// 5; LeftButton is hidden on the first page and shows once the page moves right.
		Assert.Equal("<" + StageList.GetStageViewName(0) + "> 1/5", Text(museum, "Caption/Label"));
		Assert.False(museum.Find("LeftButton").gameObject.activeSelf);
		// While a museum is open the collection's ShareButton is hidden; Cancel closes the museum
		// and shows it again.
		Assert.False(UiPartsTests.Find(collection, "ShareButton").GetComponent<NGUIComponent>().IsVisible());

		PressIn(museum, "RightButton");
		Assert.Equal("???", Text(museum, "Message/Label"));
		Assert.Equal("<???> 2/5", Text(museum, "Caption/Label"));
		Assert.True(museum.Find("LeftButton").gameObject.activeSelf);

		PressIn(museum, "Cancel");
		Assert.False(museum.gameObject.activeSelf);
		Assert.True(UiPartsTests.Find(collection, "ShareButton").GetComponent<NGUIComponent>().IsVisible());
	}

	[Fact]
	public void ThePapyrusMuseumShowsHeldPiecesOnlyAndCaptionsOnlyAWholeSet()
	{
		var save = Global.gi().saveData;
		// Set 1 is complete and set 2 holds only piece 2, so page 1 shows all four pieces with the
		// set's caption, and page 2 enables only slot 2, with a texture, under a "???" caption.
		for (int i = 0; i < 4; i++) save.AddHasPapyrus(ePapyrusName.Papyrus1, i);
		save.AddHasPapyrus(ePapyrusName.Papyrus2, 2);
		var museum = Open(Collection(), "Papyrus");
		Assert.Equal("パピルス 其の一", Text(museum, "TextureCaption/Label"));
		Assert.All(Enumerable.Range(0, 4), i => Assert.True(museum.Find("Textures/" + i).GetComponent<UITexture>().enabled));

		PressIn(museum, "RightButton");
		Assert.Equal("???", Text(museum, "TextureCaption/Label"));
		Assert.Equal(new[] { false, false, true, false }, Enumerable.Range(0, 4).Select(i => museum.Find("Textures/" + i).GetComponent<UITexture>().enabled));
		Assert.NotNull(museum.Find("Textures/2").GetComponent<UITexture>().mainTexture);
	}

	[Fact]
	public void TheMovieMuseumOpensMoviesByClearsAndPlaysTheOpening()
	{
		var museum = Open(Collection(), "Movie");
		// Nothing is cleared in this test, so only the first of three movies is playable: page 2
		// hides PlayButton and shows no thumbnail.
		Assert.Equal("1/3", Text(museum, "Caption"));
		Assert.True(museum.Find("PlayButton").gameObject.activeSelf);
		Assert.NotNull(museum.Find("Thumbnail").GetComponent<UITexture>().mainTexture);

		PressIn(museum, "RightButton");
		Assert.Equal("2/3", Text(museum, "Caption"));
		Assert.False(museum.Find("PlayButton").gameObject.activeSelf);
		Assert.Null(museum.Find("Thumbnail").GetComponent<UITexture>().mainTexture);

		PressIn(museum, "LeftButton");
		PressIn(museum, "PlayButton");
		var yesNo = GameObject.Find("YesNoDialogPanel").transform;
		Assert.Equal("ムービーを再生しますか？", Text(yesNo, "Message/Label"));
		Press(yesNo.Find("Yes").gameObject);
		// Answering Yes turns on movie mode and, after 60 frames, the Opening scene is active.
		Frames(60);
		Assert.True(Global.gi().mIsMovieMode);
		Assert.Equal("Opening", SceneManager.GetActiveScene().name);
	}
}
