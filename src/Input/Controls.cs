/*
 * Keeps one frame of input state: a bitmask of named buttons and the previous frame's mask, typed
 * text and key codes, relative and absolute mouse values, view angles, movement axes and look
 * settings. Button names must first be registered with AddButtonBits, which gives each name its
 * own bit. Pressed, Released, NewPressed and NewReleased then test that bit in the current and
 * previous masks. Reset copies the current mask into the previous one and clears the text, so it
 * has to run once per frame before the new buttons are set for the New* checks to see transitions.
 */
using System;
using System.Collections.Generic;

using Axiom.Math;
using Axiom.Input;

namespace GameFramework.Input
{
    public class Controls
    {
        /// <summary>
        /// Holds one bit for each registered button, in the layout AddButtonBits assigns.
        /// </summary>
        private long m_iButtons;
        /// <summary>
        /// Mask as it stood before the last Reset; the edge tests compare against it.
        /// </summary>
        private long m_iOldButtons;

        private string m_sText = "";
        private List<KeyCodes> m_textCodes = new List<KeyCodes>();

        /// <summary>
        /// Indices 0, 1 and 2 are the X, Y and Z values exposed by the MouseRel and MouseAbs
        /// properties.
        /// </summary>
        private int[] m_relMouse = new int[3];
        private int[] m_absMouse = new int[3];	
        /// <summary>
        /// Index 0 is pitch, 1 is yaw and 2 is roll.
        /// </summary>
        private float[] m_view = new float[3];	
        /// <summary>
        /// Index 0 is strafe and 1 is forward movement.
        /// </summary>
        private float[] m_move = new float[2];

        private Dictionary<string, long> m_buttonBits = new Dictionary<string, long>();

        //Configuration output
        private float m_flLookSensitivity = 0f;
        private bool invertx = false;
        private bool inverty = false;
        
        public Controls()
        {
            
        }

        //Small shortcuts             	
        public bool Pressed(string button) 
        {
            try
            {
                // A button counts as down when its bit is set in the current mask; an unregistered
                // name throws an Exception wrapping the KeyNotFoundException.
                return (m_iButtons & m_buttonBits[button]) > 0;
            }
            catch(KeyNotFoundException e){
				throw new Exception("'" + button + "' is an undefined button.", e);
			}
        }
        
        public bool NewPressed(string button)
        {
            try
            {
                // True only when the bit is clear in the old mask and set in the current one. For
                // example, the third name registered has bit 4: with an old mask of 0 and a
                // current mask of 4 this is true, but after Reset and the same bit set again, both
                // masks hold 4 and it is false.
                return ((m_iButtons & m_buttonBits[button]) > 0) && !((m_iOldButtons & m_buttonBits[button]) > 0);
            }
            catch(KeyNotFoundException e){
				throw new Exception("'" + button + "' is an undefined button.", e);
			}
        }
        
        public bool Released(string button)
        {
            try
            {
                // True on every frame the bit is clear, not just the frame of release.
                return (m_iButtons & m_buttonBits[button]) == 0;
            }
            catch(KeyNotFoundException e){
				throw new Exception("'" + button + "' is an undefined button.", e);
			}
        }
        
        public bool NewReleased(string button)
        {
            try
            {
                // The opposite edge: the bit was set in the old mask and is clear now.
                return ((m_iButtons & m_buttonBits[button]) == 0) && ((m_iOldButtons & m_buttonBits[button]) > 0);
            }
            catch(KeyNotFoundException e){
				throw new Exception("'" + button + "' is an undefined button.", e);
			}
        }
        
        public void Reset()
        {
            // The current mask must be copied before it is zeroed; otherwise the old mask would
            // always be 0 and NewReleased could never be true.
            m_iOldButtons = m_iButtons;
            m_iButtons = 0;
            m_sText = "";
            m_textCodes.Clear();
        }

        public void AddButtonBits(string buttonName)
        {                     
            // Bits are handed out in registration order: the first name gets 1, the second 2 and
            // the third 4.
            int count = m_buttonBits.Count;
                        
            // The limit of 63 keeps to bits 0 through 62, so the sign bit is never set and the > 0
            // tests stay valid. Registering a duplicate name throws ArgumentException from
            // Dictionary.Add.
            if(count < 63)
            {
                m_buttonBits.Add(buttonName, 1L << count);
            }
            else{
                throw new Exception("Too many buttons have been added.\n");
            }
        }

        public void ResetButtonBits()
        {
            // Both masks are cleared so that bits left from old names are not read under names
            // registered later.
            m_buttonBits.Clear();
            m_iOldButtons = m_iButtons = 0;
        }

        public void ResetView()
        {
            m_view[0] = m_view[1] = m_view[2] = 0.0f;
        }

        public void ResetMouse()
        {
            m_relMouse[0] = m_relMouse[1] = m_relMouse[2] = 0;
            m_absMouse[0] = m_absMouse[1] = m_absMouse[2] = 0;	
        }

        public void ResetMovement()
        {
            m_move[0] = m_move[1] = 0;	
        }

        //Accessors
        public long CurrentButtons
        {
            get {
                return m_iButtons;	
            }
            set {
                m_iButtons = value;
            }
        }

        public string CurrentText 
        { 
            get { 
                return m_sText; 
            }
            set {
                m_sText = value; 
            }
        }

        public List<KeyCodes> CurrentTextCodes
        {
            get {
                return m_textCodes;
            }
            set {
                m_textCodes = value;
            }
        }

        public long OldButtons
        {
            get {
                return m_iOldButtons;
            }
            set {
                m_iOldButtons = value;
            }
        }


        public int MouseRelX{
            get {
                return m_relMouse[0];	
            }
            set {
                m_relMouse[0] = value;
            }
        }

        public int MouseRelY
        {
            get {
                return m_relMouse[1];	
            }
            set {
                m_relMouse[1] = value;
            }
        }

        public int MouseRelZ
        {
            get {
                return m_relMouse[2];	
            }
            set {
                m_relMouse[2] = value;
            }
        }

        public int MouseAbsX
        {
            get {
                return m_absMouse[0];	
            }
            set {
                m_absMouse[0] = value;
            }
        }

        public int MouseAbsY
        {
            get {
                return m_absMouse[1];	
            }
            set {
                m_absMouse[1] = value;
            }
        }

        public int MouseAbsZ
        {
            get {
                return m_absMouse[2];	
            }
            set {
                m_absMouse[2] = value;
            }
        }

        public float Pitch
        {
            get {
                return m_view[0];	
            }
            set {
                m_view[0] = value;
            }
        }

        public float Yaw
        {
            get {
                return m_view[1];	
            }
            set {
                m_view[1] = value;
            }
        }

        public float Roll
        {
            get {
                return m_view[2];	
            }
            set {
                m_view[2] = value;
            }
        }
    
        public float Sensitivity
        {
            get {
                return m_flLookSensitivity;
            }
            set {
                m_flLookSensitivity = value;
            }
        }                

        public bool InvertX
        {
            get { 
                return invertx; 
            }
            set { 
                invertx = value;
            }
        }

        public bool InvertY
        {
            get { 
                return inverty; 
            }
            set { 
                inverty = value; 
            }
        }

        public float StrafeMovement
        {
            get {
                return m_move[0];	
            }
            set {
                m_move[0] = value;	
            }
        }

        public float ForwardMovement
        {
            get {
                return m_move[1];	
            }
            set {
                m_move[1] = value;	
            }
        }

        /// <summary>
        /// Returns the raw bit for a name; unlike Pressed, an unknown name throws the
        /// KeyNotFoundException directly.
        /// </summary>
        public long this[string key]
        {
            get {
                return m_buttonBits[key];
            }
        }  
    }
}
