using System;
using System.Linq;
using PlayFab;
using UnityEngine;
using Xunit;
using static HeroScreenTests;
using static MetaScreenTests;
using static ServerFunctionsTests;

public class GachaDrawTests : IDisposable
{
    public GachaDrawTests()
    {
        EngineHost.Reset();
        GlobalGameController.currentScene = string.Empty;
        PlayFabLocalServer.Reset();
    }

    public void Dispose()
    {
        EngineHost.Reset();
        PlayFabLocalServer.Reset();
    }

    [Fact]
    public void NormalDrawsGiveHero10005AndAPassiveWhoseCardShowsItsName()
    {
        PlayFabLocalServer.VirtualCurrency["GC"] = 3000000;
        Player player = Boot();
        UI_PurchaseDescriptionPanel purchase = GachaShop(out _);
        SkillMetaData passive = null;

        // draws are random: up to 3000, until both are drawn
        for (int draw = 0; draw < 3000 && (passive == null || !player.heroInventory.ContainsHero(10005)); draw++)
        {
            purchase.setNonCatalogItem("GC", 1000, null, "Normal ball", "", 1, null, 1000, 1000, true, true, "normal");
            purchase.onClickPurchase();
            EngineHost.Step(2);
            passive = passive ?? player.currentSave.skillData.ownedSkills.Select(s => Singleton<SkillPool>.Instance.GetSkill(s.id)).FirstOrDefault(s => s.SkillGenre == SkillMetaData.Genre.passive);
        }
        Assert.True(player.heroInventory.ContainsHero(10005));
        UI_SkillCardPanel card = SkillCard(out _);
        // the reward panel's skill button is built without its parts: out of the card's events
        SingleInstance<UI_GachaRewardPanel>.Instance.skillItem.gameObject.SetActive(false);
        card.loadSkill(passive, player.GetSkillLevel(passive.ID), true);

        Assert.NotEqual("Skill DisplayName Placeholder", card.titleText.text);
    }
}
