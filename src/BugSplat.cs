/*
 * Draws fading bug splats and blood over the whole screen. Reset and Damage each claim the first
 * free slot of twenty. Each one scatters the requested number of splats at random screen
 * fractions, gives each a random texture and starts the slot's timer. Update advances the timers
 * of active slots and frees each slot when its timer reaches the end. Draw makes each slot dimmer
 * as its time runs out, under additive blending, and while any blood is on screen the splats are
 * not drawn. LoadContent must run before Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwarmData;
using SwarmData.Helper;

namespace Swarm
{
	public class BugSplat
	{
		SpriteBatch spriteBatch;
		
		public Boolean Active = false;
		public Boolean Active2 = false;
		
		Texture2D[] screensplatTextures = new Texture2D[5];
		Texture2D[] screensplatAlienTextures = new Texture2D[5];
		Texture2D[] screensplatTextures2 = new Texture2D[5];
		
		/// <summary>
		/// Lifetime in ticks; at 100 ns per tick this is 2.5 seconds. Update checks both slot sets
		/// against duration.
		/// </summary>
		long duration = 25000000;
		long duration2 = 25000000;
		long[] elapsed = new long[20];
		long[] elapsed2 = new long[20];
		Boolean[] ActiveLayer = new Boolean[20];
		Boolean[] ActiveLayer2 = new Boolean[20];
		Int32[] numSplats = new Int32[20];
		Int32[] numSplats2 = new Int32[20];
		
		/// <summary>
		/// Indexed [splat, slot]: up to 10 splats in each of 20 slots, so the splats argument to
		/// Reset or Damage must not exceed 10.
		/// </summary>
		Vector2[,] splatPos = new Vector2[10,20];
		Vector2[,] splatPos2 = new Vector2[10,20];
		
		Int32[,] rndImage = new Int32[10,20];
		Int32[,] rndImage2 = new Int32[10,20];
		
		public BugSplat()
		{
		}
		
		public void LoadContent ()
		{
			spriteBatch = new SpriteBatch (FrameworkCore.Game.GraphicsDevice);
			
			screensplatTextures[0] = FrameworkCore.ContentManager.Load<Texture2D>("textures/screensplat1");
			screensplatTextures[1] = FrameworkCore.ContentManager.Load<Texture2D>("textures/screensplat2");
			screensplatTextures[2] = FrameworkCore.ContentManager.Load<Texture2D>("textures/screensplat3");
			screensplatTextures[3] = FrameworkCore.ContentManager.Load<Texture2D>("textures/screensplat4");
			screensplatTextures[4] = FrameworkCore.ContentManager.Load<Texture2D>("textures/screensplat5");
			
			screensplatAlienTextures[0] = FrameworkCore.ContentManager.Load<Texture2D>("textures/screensplat1Alien");
			screensplatAlienTextures[1] = FrameworkCore.ContentManager.Load<Texture2D>("textures/screensplat2Alien");
			screensplatAlienTextures[2] = FrameworkCore.ContentManager.Load<Texture2D>("textures/screensplat3Alien");
			screensplatAlienTextures[3] = FrameworkCore.ContentManager.Load<Texture2D>("textures/screensplat4Alien");
			screensplatAlienTextures[4] = FrameworkCore.ContentManager.Load<Texture2D>("textures/screensplat5Alien");
			
			screensplatTextures2[0] = FrameworkCore.ContentManager.Load<Texture2D>("textures/redblood1");
			screensplatTextures2[1] = FrameworkCore.ContentManager.Load<Texture2D>("textures/redblood2");
			screensplatTextures2[2] = FrameworkCore.ContentManager.Load<Texture2D>("textures/redblood3");
			screensplatTextures2[3] = FrameworkCore.ContentManager.Load<Texture2D>("textures/redblood4");
			screensplatTextures2[4] = FrameworkCore.ContentManager.Load<Texture2D>("textures/redblood5");
        }
		
		public void UnloadContent() 
		{
			spriteBatch.Dispose ();
			spriteBatch = null;
		}
		
		public void Update (GameTime gameTime)
		{
			Active = false;
			// Active ends up true if any slot was running at the start of this call, including one
			// that expires during it.
			for (int i = 0; i < 20; i++)
			{
				if (ActiveLayer[i])
				{
					Active = true;
					elapsed[i] += gameTime.ElapsedGameTime.Ticks;
				}
				
				// Clamping elapsed to duration keeps the alpha in Draw at exactly 0 for finished
				// slots rather than letting it go negative.
				if (elapsed[i] > duration)
				{
					elapsed[i] = duration;	
					ActiveLayer[i] = false;
				}
			}
			
			Active2 = false;
			for (int i = 0; i < 20; i++)
			{
				if (ActiveLayer2[i])
				{
					Active2 = true;
					elapsed2[i] += gameTime.ElapsedGameTime.Ticks;
				}
				
				if (elapsed2[i] > duration)
				{
					elapsed2[i] = duration;	
					ActiveLayer2[i] = false;
				}
			}
		}
		
		public void Draw ()
		{
			if (!SwarmGame.ResourcesLoaded) return;
			
			int level = SwarmGame.CurrentLevel;	
			
			Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;
			Rectangle titleSafeArea = new Rectangle (0, 0, viewport.Width, viewport.Height);
			
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
			
			Boolean did = false;
			
			for (int i = 0; i < 20; i++)
			{				
				// Blood starts at 155 and falls linearly: halfway, (25,000,000 − 12,500,000) × 155
				// / 25,000,000 gives 77. Unused slots have elapsed 0 but numSplats2 of 0, so they
				// draw nothing.
				byte alpha2 = Convert.ToByte( ((duration2 - elapsed2[i]) * 155) / duration2 );
				if (alpha2 > 0)
				{
					for (int j = 0; j < numSplats2[i]; j++) 
					{
						Rectangle target = new Rectangle (Convert.ToInt32 (splatPos2[j, i].X * viewport.Width), Convert.ToInt32 (splatPos2[j, i].Y * viewport.Height), 512, 512);
						// With additive blending a darker tint adds less light, which is how the
						// fade shows.
						spriteBatch.Draw (screensplatTextures2[rndImage2[j, i]], target, new Color (alpha2, alpha2, alpha2));
						did = true;
						
					}
				}
			}
			
			// Splats are skipped for the whole frame if any blood sprite was drawn.
			if (!did)
			{
				for (int i = 0; i < 20; i++)
				{			
					byte alpha = Convert.ToByte( ((duration - elapsed[i]) * 255) / duration );
					if (alpha > 0)
					{
						for (int j = 0; j < numSplats[i]; j++) 
						{
							Rectangle target = new Rectangle (Convert.ToInt32 (splatPos[j, i].X * viewport.Width), Convert.ToInt32 (splatPos[j, i].Y * viewport.Height), 512, 512);
							// From level 16 on, the alien textures replace the regular ones.
							if (level < 16)
							 	spriteBatch.Draw (screensplatTextures[rndImage[j, i]], target, new Color (alpha, alpha, alpha));
							else
								spriteBatch.Draw (screensplatAlienTextures[rndImage[j, i]], target, new Color (alpha, alpha, alpha));

							
						}
					}
				}
			}
			
			spriteBatch.End ();
		}
		
		public void Reset (int splats)
		{
			// Takes the first free slot; if all twenty are busy, the request is dropped.
			for (int i = 0; i < 20; i++)
			{
				if (!ActiveLayer[i])
				{
					numSplats[i] = splats;
					for (int j= 0; j < splats; j++)
					{
						splatPos[j,i].X = HelperMath.RandomNormal();
						splatPos[j,i].Y = HelperMath.RandomNormal();
						// The floor of the random value times 5 picks one of five textures; the
						// index stays in 0 to 4 only while RandomNormal returns at least 0 and
						// below 1.
						rndImage[j, i] = Convert.ToInt32(Math.Floor(HelperMath.RandomNormal() * 5f));
					}
					
					elapsed[i] = 0;	
					ActiveLayer[i] = true;
					Active = true;
					return;
				}
			}
		}
		
		public void Damage (int splats)
		{
			for (int i = 0; i < 20; i++)
			{
				if (!ActiveLayer2[i])
				{
					numSplats2[i] = splats;
					for (int j= 0; j < splats; j++)
					{
						splatPos2[j,i].X = HelperMath.RandomNormal();
						splatPos2[j,i].Y = HelperMath.RandomNormal();
						rndImage2[j, i] = Convert.ToInt32(Math.Floor(HelperMath.RandomNormal() * 5f));
					}
					
					elapsed2[i] = 0;	
					ActiveLayer2[i] = true;
					Active2 = true;
					return;
				}
			}
		}
	}
}
