/*
 * Loads the scene and steps the game loop in fixed 1/30-second frames for a given number of
 * seconds. The first argument gives the seconds in invariant culture and defaults to 4. Every
 * Unity log message is echoed together with Time.time. The program prints the HUD level and
 * progress once, then, on the first frame the UISpecialOffer object is active, its price, dublons
 * and each visible item.
 */
using System;
using System.Globalization;
using System.IO;
using Host;
using Survival.Views.Panels;
using Survival.Views.UIView;
using UnityEngine;
using UnityEngine.UI;

const float FRAME = 1f / 30;
var seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 4f;
Application.logMessageReceived += (message, stackTrace, type) => Console.WriteLine($"[{Time.time:0.00}] {message}");

var context = GameScene.Load(Path.Combine(AppContext.BaseDirectory, "save.json"));
var hud = UnityEngine.Object.FindObjectOfType<UIHudStatusBar>();
Console.WriteLine($"HUD: level {GameScene.Field<Text>(hud, "_level").text}, progress {GameScene.Field<Image>(hud, "_progress").fillAmount:P0}");

var offer = context.Container.Resolve<UISpecialOffer>();
var shown = false;
// time adds up float steps of 1/30, so 4 seconds gives about 120 steps.
for (var time = 0f; time < seconds; time += FRAME)
{
    PlayerLoop.Step(FRAME);
    // shown makes the offer print only once, even if the window stays open for later frames.
    if (shown || !offer.gameObject.activeSelf) continue;
    shown = true;
    Console.WriteLine($"Special offer: price {GameScene.Field<Text>(offer, "_realMoneyCost").text}, dublons {GameScene.Field<Text>(offer, "_moneyInOffer").text}");
    var images = GameScene.Field<Image[]>(offer, "_itemImages");
    var names = GameScene.Field<Text[]>(offer, "_itemTexts");
    var amounts = GameScene.Field<Text[]>(offer, "_amountTexts");
    for (int i = 0; i < names.Length; i++)
    {
        // An item counts as shown when the slot object holding its image is active.
        if (images[i].transform.parent.gameObject.activeSelf) Console.WriteLine($"  {names[i].text} x{amounts[i].text}");
    }
}
Console.WriteLine(shown ? "The special offer window is open." : "The special offer window did not open.");
Application.Quit();
