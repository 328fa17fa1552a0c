/*
 * Checks the screen stack and the input layer. Recorder is a screen that counts HandleInput calls
 * and stores the text passed to OnRegainFocus. Constructing a screen puts it on the stack, and
 * only the top screen gets input. Popping passes a string to the screen below, which then takes
 * input in the next frame. Other tests pin down how pressed and held keys differ in
 * ControlManager, with Space standing for pad 0's A button, and check that AboutScreen closes on
 * the Back key.
 */
using Microsoft.Xna.Framework.Input;
using Renderer;
using Screens;
using Xunit;

namespace AvatarSlapFight.Tests
{
    [Collection("game")]
    public class ScreenTests
    {
        readonly Game1 m_game;

        public ScreenTests(GameFixture fixture)
        {
            m_game = fixture.Game;
            Play.Reset(m_game);
        }

        class Recorder : Screen
        {
            public int Inputs;
            public string Regained;
            public Recorder() : base(false, false, false) { }
            public override void Draw(TimeTracker gameTime) { }
            public override void Update(TimeTracker gameTime) { }
            public override void HandleInput(TimeTracker gameTime) { Inputs++; }
            public override void OnRegainFocus(string applicatorInfo) { Regained = applicatorInfo; }
        }

        [Fact]
        public void NewScreenTakesInputAndPopHandsFocusBack()
        {
            Recorder below = new Recorder();
            Recorder above = new Recorder();
            // After one frame, only the screen added last has handled input.
            Play.Frame(m_game);
            Assert.Equal(0, below.Inputs);
            Assert.Equal(1, above.Inputs);

            // The string given to PopScreen is what the screen below receives through
            // OnRegainFocus.
            ScreenStorage.PopScreen("back");
            Play.Frame(m_game);
            Assert.Equal("back", below.Regained);
            Assert.Equal(1, below.Inputs);
            Assert.Equal(1, ScreenStorage.Count);
        }

        [Fact]
        public void PressedIsOneFrameHoldingLastsAndDetectInputFindsThePad()
        {
            // First frame with Space down: it counts as a press and as a hold, and DetectInput
            // reports pad 0.
            Play.Frame(m_game, Keys.Space);
            Assert.True(ControlManager.PressedActivate(0));
            Assert.True(ControlManager.HoldingButton(0, Buttons.A));
            Assert.Equal(0, ControlManager.DetectInput());

            // Space is still down, so it is held but no longer a new press, and DetectInput
            // returns -1.
            Play.Frame(m_game, Keys.Space);
            Assert.False(ControlManager.PressedActivate(0));
            Assert.True(ControlManager.HoldingButton(0, Buttons.A));
            Assert.Equal(-1, ControlManager.DetectInput());

            Play.Frame(m_game);
            Assert.False(ControlManager.HoldingButton(0, Buttons.A));
            // Pad -1 never reports a press here.
            Assert.False(ControlManager.PressedActivate(-1));
        }

        [Fact]
        public void AboutClosesOnB()
        {
            new AboutScreen();
            Play.Frame(m_game);
            Assert.Equal(1, ScreenStorage.Count);
            // Back acts as B and removes AboutScreen, which leaves the stack empty.
            Play.Press(m_game, Keys.Back);
            Assert.Equal(0, ScreenStorage.Count);
        }
    }
}
