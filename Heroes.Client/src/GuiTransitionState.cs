using UnityEngine; 
 
//Class to track animation between two opening and closing states 
public class GuiTransitionState 
{ 
	public  bool  State      = false;	//current state.
	public  bool  Animating  = false;	//if current state in transition right now (animating opening or closing). 
	public  float Key        = 0.0f;	//key = 0 means state closed, key = 1 means state open, 0<key<1 means animation in progress.
    public float Speed = 3f;	//animate speed.

	//Method to register new state. Note - if animated = flase, than immediately apply new state.
	public void ChangeState( bool newState, bool animated ) 
	{ 
		if ( animated )
		{
			// Animation starts only on real change; State keeps its old value until the animation
			// ends, unless the animation in progress is reversed.
			if ( State != newState ) //if newState != State than start animation
				Animating = true; 
			else if ( Animating ) //reverse the animation in progress
				State = !State;
		}
		else 
		{ 
			State = newState; 
			Key   = newState ? 1.0f : 0.0f; 
			Animating = false; 
		} 
	} 
 
	//Update transition State based on animation time. 
	public void Update() 
	{ 
		if( Animating ) //if animating
		{ 
			// State is still the old value here, so true means the transition is closing.
			if ( State )//if State closing
			{ 
				// Uses MyTools.DeltaTime, so nothing moves for the frames right after a level
				// load; speed 3 takes about a third of a second.
				Key -= MyTools.DeltaTime * Speed; 
				if( Key <= 0 ) 
				{ 
					Key = 0; 
					Animating = false; 
					State = !State;//invert State after animation end
				} 
			} 
			else //if State opening
			{ 
				Key += MyTools.DeltaTime * Speed; 
				if( Key >= 1 ) 
				{ 
					Key = 1; 
					Animating = false; 
                    State = !State;//invert State after animation end
				} 
			} 
		} 
	} 
 
} 
