/*
 * Checks rules that run without starting the app: the index letter of a name, how contacts are
 * bucketed and joined into a number list, the trial limit on group size, and the jump-list brush
 * converters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SmsAssistant.Data;
using Xunit;

namespace SmsAssistant.Tests
{
    public class RuleTests
    {
        [Fact]
        public void TheInitialIsTheLatinLetterThePinyinInitialOrHash()
        {
            // A lowercase Latin initial is upper-cased.
            Assert.Equal("B", PersonEntity.GetCharSpellCode("bob"));
            // A Chinese name gets its pinyin initial.
            Assert.Equal("Z", PersonEntity.GetCharSpellCode("张伟"));
            Assert.Equal("#", PersonEntity.GetCharSpellCode("5"));
            // A digit gives '#', whether there is one digit or several.
            Assert.Equal("#", PersonEntity.GetCharSpellCode("12"));
        }

        [Fact]
        public void ContactsDataHas27GroupsWithNamesSortedAndRefusesAnEmptyList()
        {
            // Each number equals its name, so the SeletAll output shows which contacts went in.
            var people = new[] { "Bob", "Ann", "Abe", "12" }.Select(n => new PersonEntity { DisplayName = n, PhoneNumbers = n }).ToList();
            var data = new ContactsData(people);

            // All 27 buckets exist, '#' first, even for letters with no contacts.
            Assert.Equal("#ABCDEFGHIJKLMNOPQRSTUVWXYZ", string.Concat(data.Select(g => g.Key)));
            Assert.Equal(new[] { "Abe", "Ann" }, data[1].Select(p => p.DisplayName));
            Assert.Equal("12", data[0].Single().DisplayName);
            // Numbers are joined in bucket order, each followed by ';'.
            Assert.Equal("12;Abe;Ann;Bob;", data.SeletAll());
            // An empty list throws the base Exception type exactly.
            Assert.Throws<Exception>(() => new ContactsData(new List<PersonEntity>()));
        }

        [Fact]
        public void ATrialGroupTakesUpToTenMembers()
        {
            // Ten members is still allowed on trial and eleven is not.
            Assert.True(GroupPersonsPage.AddMemberByTrial(10));
            Assert.False(GroupPersonsPage.AddMemberByTrial(11));
        }

        [Fact]
        public void TheJumpListBrushesShowWhichLettersHaveContacts()
        {
            var resources = new Application().Resources;
            var full = new PersonGroup("A") { new PersonEntity() };
            var empty = new PersonGroup("B");
            var background = new GroupToBackgroundBrushValueConverter();
            var foreground = new GroupToForegroundBrushValueConverter();

            // A group with contacts gets the accent brush, an empty one the chrome brush, and a
            // value that is not a group gives null.
            Assert.Same(resources["PhoneAccentBrush"], background.Convert(full, null, null, null));
            Assert.Same(resources["PhoneChromeBrush"], background.Convert(empty, null, null, null));
            Assert.Null(background.Convert("A", null, null, null));
            // Foreground is white when a letter has contacts and the disabled brush when it has
            // none.
            Assert.Equal(Colors.White, ((SolidColorBrush)foreground.Convert(full, null, null, null)).Color);
            Assert.Same(resources["PhoneDisabledBrush"], foreground.Convert(empty, null, null, null));
            Assert.Null(foreground.Convert("A", null, null, null));
        }
    }
}
