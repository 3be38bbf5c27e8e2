/*
 * Checks the three flow types on a bare object built by MakeFlow, with no scene around it.
 * FixedFlow steps through its elements in name order, RandomFlow plays each element once per round
 * in some order, and ConcurrentFlow has no next element. The tests move the cursor with Advance,
 * Seek, Rewind and RewindUnlessNextExists and read Current, Next and Elements after each call.
 */
using System.Collections.Generic;
using App.Game.Flows;
using Example;
using UnityEngine;
using Xunit;

namespace Ocean.Tests
{
	public class FlowTests
	{
		/// <summary>
		/// A flow whose elements are added in reverse, so their order comes from their names.
		/// </summary>
		static T MakeFlow<T>(int elements) where T : Flow
		{
			Host.Reset();
			var go = new GameObject("Flow");
			// Awake is put off until activation, so the flow starts up only after all its elements
			// exist under the object.
			go.SetActive(false);
			for (int i = elements; i >= 1; i--)
			{
				OceanScene.Node("Element" + i, go.transform, Vector3.zero).AddComponent<FlowElement>();
			}
			T flow = go.AddComponent<T>();
			go.SetActive(true);
			return flow;
		}

		[Fact]
		public void AFixedFlowWalksItsElementsByNameSeeksByReplayingAndRewindsOnlyAtItsEnd()
		{
			var flow = MakeFlow<FixedFlow>(3);
			Assert.Null(flow.Current);
			Assert.True(flow.Advance());
			Assert.Equal("Element1", flow.Current.name);
			Assert.Equal("Element2", flow.Next.name);
			// Element2 still exists as the next element, so the flow stays on Element1.
			flow.RewindUnlessNextExists();
			Assert.Equal("Element1", flow.Current.name);
			Assert.True(flow.Seek(flow.Elements[2]));
			Assert.Equal("Element3", flow.Current.name);
			// At Element3 there is nothing left to advance to; rewinding then clears Current and
			// makes Element1 next again.
			Assert.False(flow.Advance());
			flow.RewindUnlessNextExists();
			Assert.Null(flow.Current);
			Assert.Equal("Element1", flow.Next.name);
			// Seeking an element outside the flow fails and leaves Next null.
			Assert.False(flow.Seek(new GameObject("Stranger").AddComponent<FlowElement>()));
			Assert.Null(flow.Next);
		}

		[Fact]
		public void ARandomFlowPlaysEachElementOnceARoundAndNeverRepeatsTheLastAtOnce()
		{
			var flow = MakeFlow<RandomFlow>(3);
			for (int round = 0; round < 30; round++)
			{
				var seen = new HashSet<FlowElement>();
				while (flow.Advance())
				{
					Assert.True(seen.Add(flow.Current));
				}
				Assert.Equal(3, seen.Count);
				FlowElement last = flow.Current;
				flow.Rewind();
				// Thirty rounds check that the first element of a round is never the last element
				// of the round before.
				Assert.NotSame(last, flow.Next);
			}
			Assert.True(flow.Seek(flow.Elements[1]));
			Assert.Same(flow.Elements[1], flow.Current);
			Assert.NotSame(flow.Elements[1], flow.Next);
		}

		[Fact]
		public void AConcurrentFlowHasNoNextAndSeeksAnyOfItsElements()
		{
			var flow = MakeFlow<ConcurrentFlow>(3);
			// With no next element Advance fails, but Seek can still make any element current.
			Assert.False(flow.Advance());
			Assert.Null(flow.Next);
			Assert.True(flow.Seek(flow.Elements[2]));
			Assert.Same(flow.Elements[2], flow.Current);
			Assert.Null(flow.Next);
			flow.Rewind();
			Assert.Null(flow.Current);
		}
	}
}
