using Xunit;

namespace NorriNo.Tests
{
    public class StartTests
    {
        [Fact]
        public void SeedUserSignsInToClockInAfterTheServerRefusesAWrongPassword()
        {
            using var app = new AppHost();
            Assert.Contains("=== Sign In ===", app.Screen("wait Forgot Your Password 60"));

            var refused = app.Screen("type username lee@easy.example", "type password wrong", "tap Sign In", "wait The user name or password is not correct 30");
            Assert.Contains("--- alert ---", refused);
            Assert.DoesNotContain("wait failed", refused);

            var signedIn = app.Screen("answer Ok", "type password easy1", "tap Sign In", "wait Clock In 30");
            Assert.Contains("=== Clock In ===", signedIn);
            app.AnswerUpdateLater();
            // The start page opens the clock page once more after Sign In closes, which closes the menu.
            Assert.Contains(Enumerable.Range(0, 4).Select(_ => app.Screen("menu")), menu => menu.Contains("Lee Lenient"));
        }
    }
}
