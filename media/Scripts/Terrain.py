# Terrain commands: the terrain is saved to or loaded from the named file when play resumes.

def saveterrain(name):
    Variables["terrainfilename"] = str(name)
    Variables["saveterrain"] = True
    print("terrain will be saved to " + str(name))

def loadterrain(name):
    Variables["terrainfilename"] = str(name)
    Variables["loadterrain"] = True
    print("terrain will be loaded from " + str(name))
