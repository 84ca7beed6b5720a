/*
 * Holds sprite-sheet animations under unique names in three parallel lists that share one index.
 * The AddAnimation overloads each fill in defaults and pass down to the full overload, which loads
 * the sheet once per name and splits it into frames. Update advances every animation and drops any
 * that became inactive while flagged for removal. Lookups by name go through IndexOf on the name
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics;
using FarseerPhysics.Common;
using FarseerPhysics.Factories;

namespace DrateDex
{
	public class AnimatorManager
	{
		ContentManager content;
		SpriteBatch spriteBatch;

		/// <summary>
		/// Every add and remove touches all three lists at the same index, keeping name, path and
		/// animation aligned.
		/// </summary>
		List<AnimateTexture> Animations = new List<AnimateTexture>();
		List<string> AnimationsNames = new List<string>();
		List<string> AnimationsPaths = new List<string>();

		public AnimatorManager(Game game, SpriteBatch spriteBatch, float wantedWidth, float wantedHeight, ContentManager content)
		{
			this.content = content;
			this.spriteBatch = spriteBatch;
		}

		/// <summary>
		/// Only animations created after this call get the new batch; existing ones keep the batch
		/// they were built with.
		/// </summary>
		public void SetSpriteBatch(SpriteBatch spriteBatch)
		{
			this.spriteBatch = spriteBatch;
		}

		public AnimateTexture AddAnimation(int rowNumber, int columnsNumber, string animationName, string path)
		{
			// Default frame speed is 0.04.
			return AddAnimation(rowNumber, columnsNumber, 0.04f, animationName, path);
		}

		public AnimateTexture AddAnimation(int rowNumber, int columnsNumber, float Speed, string animationName, string path)
		{
			return AddAnimation(rowNumber, columnsNumber, Speed, animationName, path, false);
		}

		public AnimateTexture AddAnimation(int rowNumber, int columnsNumber, float Speed, string animationName, string path, bool Continue)
		{
			return AddAnimation(rowNumber, columnsNumber, Speed, animationName, path, Continue, false, false);
		}

		public AnimateTexture AddAnimation(int rowNumber, int columnsNumber, float Speed, string animationName, string path, bool Continue, bool OnDeactivateRemove)
		{
			return AddAnimation(rowNumber, columnsNumber, Speed, animationName, path, Continue, false, OnDeactivateRemove);
		}

		public AnimateTexture AddAnimation(int rowNumber, int columnsNumber, float Speed, string animationName, string path, bool Continue, bool Active, bool OnDeactivateRemove)
		{
			return AddAnimation(rowNumber, columnsNumber, Speed, animationName, path, Continue, Active, OnDeactivateRemove, 0, 0);
		}

		public AnimateTexture AddAnimation(int rowNumber, int columnsNumber, float Speed, string animationName, string path, bool Continue, bool Active, bool OnDeactivateRemove, int texturesNumber)
		{
			return AddAnimation(rowNumber, columnsNumber, Speed, animationName, path, Continue, Active, OnDeactivateRemove, 0, 0, texturesNumber);
		}

		public AnimateTexture AddAnimation(int rowNumber, int columnsNumber, float Speed, string animationName, string path, bool Continue, bool Active, bool OnDeactivateRemove, int widthDecrease, int hightDecrease)
		{
			// Frame count defaults to every cell of the sheet, e.g. 4 by 3 gives 12.
			return AddAnimation(rowNumber, columnsNumber, Speed, animationName, path, Continue, Active, OnDeactivateRemove, widthDecrease, hightDecrease, rowNumber * columnsNumber);
		}

		public AnimateTexture AddAnimation(int rowNumber, int columnsNumber, float Speed, string animationName, string path, bool Continue, bool Active, bool OnDeactivateRemove, int widthDecrease, int hightDecrease, int texturesNumber)
		{
			// A name already present returns the existing animation; the new path and settings are
			// ignored and nothing is loaded.
			if (AnimationsNames.Contains(animationName))
			{
				return GetTexture(animationName);
			}

			Texture2D tempTex = content.Load<Texture2D>(path);
			// Integer division, e.g. a 512-pixel-wide sheet with rowNumber 4 gives 128-pixel
			// frames; a zero count throws DivideByZeroException.
			int width = tempTex.Width / rowNumber;
			int height = tempTex.Height / columnsNumber;
			AnimateTexture texToReturn = new AnimateTexture(spriteBatch, rowNumber, columnsNumber, width, height, Speed, Continue, Active, OnDeactivateRemove, widthDecrease, hightDecrease, texturesNumber, tempTex, content);

			Animations.Add(texToReturn);
			AnimationsNames.Add(animationName);
			AnimationsPaths.Add(path);

			return texToReturn;
		}

		public void Update(float timeDelta)
		{
			for (int i = 0; i < Animations.Count; i++)
			{
				Animations[i].Update(timeDelta);

				// Removal happens after the animation's own Update; stepping i back makes the
				// entry that shifted into slot i get checked too.
				if (!Animations[i].Active && Animations[i].OnDeactivateRemove)
				{
					Animations.RemoveAt(i);
					AnimationsPaths.RemoveAt(i);
					AnimationsNames.RemoveAt(i);
					i--;
				}
			}
		}

		public void DrawAll()
		{
			for (int i = 0; i < Animations.Count; i++)
			{
				Animations[i].draw();
			}
		}

		/// <summary>
		/// An unknown name gives index -1, and indexing with it throws ArgumentOutOfRangeException;
		/// the same holds for every name lookup below.
		/// </summary>
		public void Draw(string animationName)
		{
			int index = AnimationsNames.IndexOf(animationName);
			Animations[index].draw();
		}

		public bool Present(string animationName)
		{
			return AnimationsNames.Contains(animationName);
		}

		public void ActiveAnimation(string animationName)
		{
			Animations[AnimationsNames.IndexOf(animationName)].Active = true;
		}

		public void InActiveAnimation(string animationName)
		{
			Animations[AnimationsNames.IndexOf(animationName)].Active = false;
		}

		/// <summary>
		/// Every animation is deactivated but stays registered.
		/// </summary>
		public void ResetFrames()
		{
			for (int i = 0; i < Animations.Count; i++)
			{
				Animations[i].DeActive();
			}
		}

		public bool IsActive(string animationName)
		{
			return Animations[AnimationsNames.IndexOf(animationName)].Active;
		}

		public void Remove(string animationName)
		{
			int index = AnimationsNames.IndexOf(animationName);
			Animations.RemoveAt(index);
			AnimationsPaths.RemoveAt(index);
			AnimationsNames.RemoveAt(index);
		}

		/// <summary>
		/// Only the references are dropped; loaded textures remain in the ContentManager cache.
		/// </summary>
		public void Clear()
		{
			Animations.Clear();
			AnimationsPaths.Clear();
			AnimationsNames.Clear();
		}

		public AnimateTexture GetTexture(string animationName)
		{
			int index = AnimationsNames.IndexOf(animationName);
			return Animations[index];
		}
	}
}
