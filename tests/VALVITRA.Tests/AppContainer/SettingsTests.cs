using System.Collections.Generic;
using VALVITRA.AppContainer.Core.DomainModels.Entities;
using VALVITRA.AppContainer.Core.DomainServices;
using VALVITRA.AppContainer.Core.SharedDomainModels.Extensions;
using VALVITRA.AppContainer.Infrastructure.Common;
using Xunit;

namespace VALVITRA.Tests.AppContainer
{
	public class SettingsTests
	{
		[Fact]
		public void SavedSettingsAreReadBackAndBlankValuesKeepTheOldOnes()
		{
			var service = new SettingsService(new SettingsRepository());
			var saved = 0;
			service.OnSettingsSaved += () => saved++;

			service.SaveSettings(new ContainerSettings { ApiBaseUrl = "http://127.0.0.1:1", AppIdentifier = "app-a", ApiKey = "key", EnableProductUpdates = true, ChatbotEnabled = true });
			Assert.Equal(1, saved);
			Assert.Equal("app-a", service.AppIdentifier);
			Assert.True(service.ChatbotEnabled);
			Assert.EndsWith("app-a\\users.json", service.UsersPath);

			// A blank URL and a missing key keep the earlier values. The booleans left unset are
			// saved as false, so only blank strings keep old values.
			service.SaveSettings(new ContainerSettings { ApiBaseUrl = " ", AppIdentifier = "app-b" });
			Assert.Equal("http://127.0.0.1:1", service.ApiBaseUrl);
			Assert.Equal("key", service.ApiKey);
			Assert.Equal("app-b", service.AppIdentifier);
			Assert.False(service.EnableProductUpdates);
			Assert.False(service.ChatbotEnabled);
			Assert.Equal(2, saved);
		}

		[Fact]
		public void CombineDictionariesKeepsTheFirstValueUnlessOverwriting()
		{
			var service = new SettingsService(new SettingsRepository());
			var first = new Dictionary<string, string> { ["a"] = "1" };
			var second = new Dictionary<string, string> { ["a"] = "2", ["b"] = "3" };

			// Without overwrite the first dictionary wins on "a"; with it the second does. Neither
			// call may change first.
			Assert.Equal(new Dictionary<string, string> { ["a"] = "1", ["b"] = "3" }, service.CombineDictionaries(first, second));
			Assert.Equal(new Dictionary<string, string> { ["a"] = "2", ["b"] = "3" }, service.CombineDictionaries(first, second, true));
			Assert.Equal("1", first["a"]);
			// When one side is empty or null, the other argument itself is returned, not a copy.
			Assert.Same(second, service.CombineDictionaries(new Dictionary<string, string>(), second));
			Assert.Same(first, service.CombineDictionaries(first, null));
		}

		[Fact]
		public void SanitizedRemovesTrademarkSignsFromStringsAndDictionaryValues()
		{
			Assert.Equal("Ceiling Technix", "Ceiling® Technix™©".Sanitized());
			Assert.Null(((string)null).Sanitized());
			var dict = new Dictionary<string, string> { ["Name™"] = "Rep®" };
			// Only values are sanitized; the key keeps its sign.
			Assert.Equal("Rep", dict.Sanitized()["Name™"]);
		}
	}
}
