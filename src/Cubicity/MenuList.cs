/*
 * Holds menu choices and a selected index that ChangeUp and ChangeDown step forward or back,
 * wrapping at both ends, only while Enabled is true.
 */
using System;
using System.Collections.Generic;

namespace Cubicity
{
	class MenuList
	{
		List<String> choices;
		int currentChoosedText = 0;

		public String CurrentChoice
		{
			get { return choices[currentChoosedText]; }
		}
		
		public Boolean Enabled = true;
		
		public MenuList(List<String> choices)
		{
			// Keeps the caller's list itself rather than a copy.
			this.choices = choices;
		}

		public MenuList(String[] choices)
		{
			this.choices = new List<string>(choices.Length);
			for (int i = 0; i < choices.Length; i++)
			{
				this.choices.Add(choices[i]);
			}
		}
		
		public void ChangeUp()
		{
			// With three choices, index 2 wraps to 0.
			if(Enabled == true)
			currentChoosedText = (currentChoosedText + 1) % choices.Count;
		}

		public void ChangeDown()
		{
			if (Enabled == true)
			{
				currentChoosedText--;
				if (currentChoosedText < 0)
				{
					currentChoosedText = choices.Count - 1;
				}
			}
		}
	}
}
