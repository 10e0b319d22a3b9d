# Console commands. Variables is the game's dictionary of script variables; the game applies
# these flags when play resumes, that is when the console is closed.

def help():
    print("noclip()  walk()  debugon()  debugoff()  saveterrain(name)  loadterrain(name)")

def noclip():
    Variables["noclipvar"] = True
    print("noclip on")

def walk():
    Variables["noclipvar"] = False
    print("noclip off")

def debugon():
    Variables["debug"] = True
    print("debug window on")

def debugoff():
    Variables["debug"] = False
    print("debug window off")
