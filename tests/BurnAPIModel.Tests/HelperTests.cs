/*
 * Tests RelayCommand's handling of failures and the mapping of a drive bit mask to drive letters.
 */
using System;
using Ellemex.Framework.Burn.BurnAPIModel.Actions;
using Ellemex.Framework.Burn.ViewModel;
using Xunit;

namespace Ellemex.Framework.Burn.BurnAPIModel.Tests
{
    public class HelperTests
    {
        [Fact]
        public void RelayCommand_SwallowsARefusedStart_AndAsksAgain()
        {
            // A fresh context has no target device, so starting the erase is refused. The command
            // swallows that refusal and raises CanExecuteChanged once.
            var command = new BurnContext(new TestBurnModel()).Actions.Erase.StartCommand;
            int asked = 0;
            command.CanExecuteChanged += (sender, e) => asked++;

            command.Execute(null);

            Assert.Equal(1, asked);
        }

        [Fact]
        public void RelayCommand_LetsOtherFailuresThrough()
        {
            var command = new RelayCommand(parameter => { throw new ArgumentException("bad"); });

            Assert.Throws<ArgumentException>(() => command.Execute(null));
        }

        /// <summary>
        /// Bit 0 is A. 0x14 sets bits 2 and 4, giving C and E. In 0xFC000001 only bit 0 lies within
        /// A to Z, so the result is only A.
        /// </summary>
        [Theory]
        [InlineData(0x14, "CE")]
        [InlineData(0, "")]
        [InlineData(unchecked((int)0xFC000001), "A")]
        public void DriveMaskToLetter_NamesTheDrivesOfTheMask(int mask, string letters)
        {
            Assert.Equal(letters, new string(Win32APIWrapper.DriveMaskToLetter(mask).ToArray()));
        }
    }
}
