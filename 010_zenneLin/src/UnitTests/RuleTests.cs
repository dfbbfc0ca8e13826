/*
 * Checks the validation in zenneLin's Configuration and AccountingApp without a dialog. Each test
 * builds its apps in code, runs the form-wide or the per-app check, and compares the flags, the
 * restored values and the messages. Each message joins a constant, the app's full name and a
 * second constant on a new line.
 */
using NUnit.Framework;

namespace zenneLin.UnitTests
{
   /// <summary>
   /// The validation rules the activation dialog rests on, behind the activation-code check (which
   /// refuses every code here).
   /// </summary>
   [TestFixture]
   public class RuleTests
   {
      /// <summary>
      /// ScreenName and AbbrAppName are the same, while FullAppName adds " App", so "GL" appears in
      /// messages as "GL App".
      /// </summary>
      static AccountingApp App(string screenName, string code, string numUses)
      {
         AccountingApp app = new AccountingApp();
         app.ScreenName = screenName;
         app.AbbrAppName = screenName;
         app.FullAppName = screenName + " App";
         app.Visible = 1;
         app.ActivationCode = code;
         app.NumUses = numUses;
         return app;
      }

      [Test]
      public void UpgradeRestoresAnEmptiedCodeOfAnAppThatCannotBeRemoved()
      {
         Configuration config = new Configuration();
         AccountingApp app = App("GL", "", "");
         app.CannotBeRemoved = true;
         app.OriginalActivationCode = "40213";
         app.OriginalNumUses = "5";
         config.AccountingApps.Add(app);
         string message;

         // With the third argument true, emptying both fields of an app that cannot be removed
         // fails the form.
         Assert.IsFalse(config.ValidateActivationInfo(out message, false, true));
         Assert.AreEqual(Configuration.CANNOT_EMPTY_ACTCODE_NUMUSES + "GL App\n" + Configuration.SETTING_ACTCODE_NUMUSES_TO_ORIG_VAL, message);
         // Both fields are put back from the Original values, giving 40213 and 5.
         Assert.AreEqual(new[] { "40213", "5" }, new[] { app.ActivationCode, app.NumUses });
      }

      [Test]
      public void UsesWithoutACodeFailTheFormButOnlyFlagTheApp()
      {
         Configuration config = new Configuration();
         AccountingApp app = App("GL", "", "3");
         config.AccountingApps.Add(app);
         string message;

         // Uses of 3 with no code fail the form check. Yet the app itself keeps
         // IsValidActivationInfo true, and only HasNumUsesButNoActCode is set.
         Assert.IsFalse(config.ValidateActivationInfo(out message, false, false));
         Assert.IsTrue(app.HasNumUsesButNoActCode);
         Assert.IsTrue(app.IsValidActivationInfo);
         Assert.AreEqual(Configuration.INCORRECT_ACT_CODE + "GL App\n" + Configuration.ENTER_ACT_CODE_AGAIN, message);
      }

      [Test]
      public void PerAppCheckExemptsAnEmptyCodeAndRefusesANonNumericOne()
      {
         AccountingApp empty = App("GL", "", "3");
         AccountingApp letters = App("PM", "12A45", "");

         // In the per-app check, an empty code passes even when uses are entered. "12A45" fails
         // because it holds a letter, and it sets the invalid-code tooltip.
         Assert.IsTrue(empty.ValidateActivationInfo("Reg", false));
         Assert.IsFalse(letters.ValidateActivationInfo("Reg", false));
         Assert.AreEqual(Configuration.TOOLTIP_INVALID_ACT_CODE, letters.ToolTipText);
      }

      [Test]
      public void ActivateAllValidatesEnabledEmptyEntriesButNeverHiddenOnes()
      {
         AccountingApp enabled = App("GL", "", "");
         enabled.EnableActivationCode = 1;
         AccountingApp hidden = App("PM", "", "");
         hidden.EnableActivationCode = 1;
         hidden.Visible = 0;

         // With the second argument true, an enabled, visible, empty entry is checked. With it
         // false, the entry is exempt, and a hidden entry is exempt either way.
         Assert.IsFalse(Configuration.IsExemptFromValidation(enabled, true, true));
         Assert.IsTrue(Configuration.IsExemptFromValidation(enabled, false, true));
         Assert.IsTrue(Configuration.IsExemptFromValidation(hidden, true, true));
      }
   }
}
