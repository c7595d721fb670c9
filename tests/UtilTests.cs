using System;
using Alrivio.Util;
using Xunit;

namespace Alrivio.Tests
{
	public class UtilTests
	{
		[Fact]
		public void PasswordRule()
		{
			Assert.True(AxUtil.IsValidPassword("Abcd1"));
			Assert.False(AxUtil.IsValidPassword("abcd1"));
		}
	}
}
